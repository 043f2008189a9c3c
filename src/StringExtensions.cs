namespace Evvovik
{
    /// <summary>
    /// Contains extension methods for <see cref="string"/>.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Trims a string and returns <c>null</c> instead of an empty string.
        /// </summary>
        /// <param name="text">The <see cref="string"/> to trim.</param>
        /// <returns>Returns <c>null</c> if the trimmed string is empty, else returns the trimmed string.</returns>
        public static string TrimAndNullify(this string text)
        {
            // A null input stays null and goes on to the default branch.
            text = text?.Trim();

            switch (text)
            {
                // Blank or whitespace-only text is trimmed to "", which this case turns into null.
                case "":
                    return null;

                default:
                    return text;
            }
        }
    }
}
