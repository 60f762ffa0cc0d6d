/*
 * Checks serial keys against one fixed regular expression. An entered key is written to the
 * application settings and saved only when it matches, and the stored key can be rechecked later
 * against the same pattern.
 */
using MultitrackPlayer.Properties;
using System.Text.RegularExpressions;

namespace MultitrackPlayer.Helpers
{
    public class ActivationHelper
    {
        /// <summary>
        /// The pattern has five hyphen-separated groups of five characters each and is anchored at
        /// both ends, so any leading or trailing text makes the key fail.
        /// </summary>
        private string regexPattern = @"^[A-Z]{2}[0-9]{3}[-][a-z]{3}[0-9]{2}[-][fgh][A-Z][0-9][a-z][456][-][xyz][abc][IJK][149][237][-][0-9]{2}[a-z]{2}[A-Z]$";

        public bool ValidateSerialKey(string enteredSerialKey)
        {
          


            Regex serialKeyRegex = new Regex(regexPattern);

            if (serialKeyRegex.IsMatch(enteredSerialKey))
            {
                Properties.Settings.Default.SerialKey = enteredSerialKey;
                Properties.Settings.Default.Save();

                return true;
            }
            else
            {
                return false;
            }

        }

        public bool ValidateSavedSerialKey()
        {
            Regex serialKeyRegex = new Regex(regexPattern);
            return serialKeyRegex.IsMatch(Properties.Settings.Default.SerialKey);
        }


    }
}
