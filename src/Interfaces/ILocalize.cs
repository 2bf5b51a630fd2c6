using System.Globalization;

namespace ZalleDex.Interfaces
{
    /// <summary>
    /// Localize interface.
    /// </summary>
    public interface ILocalize
    {
        /// <summary>
        /// Gets the current culture information.
        /// </summary>
        /// <returns>the current cultureInfo</returns>
        CultureInfo GetCurrentCultureInfo();

        /// <summary>
        /// Sets the locale.
        /// </summary>
        /// <param name="ci">The culture info.</param>
        void SetLocale(CultureInfo ci);
    }
}
