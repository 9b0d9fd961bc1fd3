/*
 * Holds one macro as three public strings and makes its identity case-insensitive on value, so
 * hashed collections treat "Foo" and "foo" as the same macro.
 */
namespace Dorririo.SharePoint.ImageSliderUP.MacrosProcessing
{
    internal class SLMacro
    {
        public string value;

        public string conv;

        public string replacement;

        /// <summary>
        /// Hashes the lower-cased value so the hash agrees with Equals; a null value throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return value.ToLower().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SLMacro))
            {
                return false;
            }
            // Two macros count as equal when their lower-cased values are the same.
            return (obj as SLMacro).value.ToLower() == value.ToLower();
        }

        public override string ToString()
        {
            return string.Format("value:{0}; conv:{1};", value, conv);
        }
    }
}
