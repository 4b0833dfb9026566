using System.Windows;

// Generic.xaml (default styles, e.g. DrawerControl) is in this assembly; there are no per-theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
