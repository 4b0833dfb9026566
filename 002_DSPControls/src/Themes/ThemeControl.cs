using System.Windows;

namespace DSP.Controls.Themes
{
    /// <summary>
    /// Holds the theme dictionary the program loaded last (App.ChangeTheme). Controls merge it into
    /// their own resources; setting it raises evnThemeChangeX for the windows that listen.
    /// </summary>
    public static class ThemeControl
    {
        public delegate void ThemeChangeX(ResourceDictionary theme);
        public static event ThemeChangeX evnThemeChangeX;

        private static ResourceDictionary currentTheme;
        public static ResourceDictionary CurrentTheme
        {
            get { return currentTheme; }
            set
            {
                currentTheme = value;
                if (evnThemeChangeX != null) evnThemeChangeX(value);
            }
        }
    }
}
