/*
 * Turns a platform culture string such as "en_US" into a hyphenated form, a language code and a
 * locale code, and returns the hyphenated form from ToString.
 */
namespace SolvoRix.Utils
{
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {                    
            // On null or empty input the constructor returns early, so all three properties stay
            // null.
            if (string.IsNullOrEmpty(platformCultureString))
            {
                return;
            }                    

            // Underscores become hyphens, so "en_US" is stored as "en-US".
            PlatformString = platformCultureString.Replace("_", "-"); 
            var dashIndex = PlatformString.IndexOf("-", System.StringComparison.Ordinal);
            // The check is greater than zero, so a string that starts with a dash, such as "-US",
            // goes to the else branch and becomes the whole LanguageCode.
            if(dashIndex > 0)
            {
                // Only the first two parts are kept: "zh-Hans-CN" gives LanguageCode "zh" and
                // LocaleCode "Hans".
                var parts = PlatformString.Split('-');
                LanguageCode = parts[0];
                LocaleCode = parts[1];                
            }else{               
                LanguageCode = PlatformString;
                LocaleCode = "";                
            }
        }
                
        public string PlatformString { get; private set; }
        
        public string LanguageCode { get; private set; }
        
        public string LocaleCode { get; private set; }
        
        public override string ToString()
        {
            return PlatformString;
        }
    }
}
