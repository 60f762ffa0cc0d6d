/*
  In App.xaml:
  <Application.Resources>
      <vm:ViewModelLocator xmlns:vm="clr-namespace:MultitrackPlayer.ViewModel"
                           x:Key="Locator" />
  </Application.Resources>
  
  In the View:
  DataContext="{Binding Source={StaticResource Locator}, Path=ViewModelName}"

  You can also use Blend to do all this with the tool's support.
  See http://www.galasoft.ch/mvvm
*/
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using MultitrackPlayer.ViewModel;

namespace MultitrackPlayer.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        static ViewModelLocator()
        {
            // The static constructor runs before Main is first read, so the provider is always set
            // by then.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Registered without creating it; the instance is built on the first read of Main.
            SimpleIoc.Default.Register<MainViewModel>();
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public static MainViewModel Main
        {
            get
            {
                // Without a key, SimpleIoc returns the same cached instance on every call.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        /// <summary>
        /// Cleans up all the resources.
        /// </summary>
        public static void Cleanup()
        {
            foreach(ViewModelBase vmb in SimpleIoc.Default.GetAllCreatedInstances(typeof(ViewModelBase)))
            {
                vmb.Cleanup();
            }
        }
    }
}
