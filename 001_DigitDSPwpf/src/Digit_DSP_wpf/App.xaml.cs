/*
 * Switches the application's look at run time: ChangeTheme loads a theme chosen by OEM name, a
 * language dictionary and the knob style from the DSP.Controls assembly. It merges them under one
 * container dictionary and replaces all application resources with it, returning that container.
 */
using SyvoRio.lib;
using System.Resources;
using System.Windows;
using System.Windows.Threading;
using System;
using System.Windows.Interop;

namespace Digit_DSP_wpf
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        public ResourceDictionary ChangeTheme(OEMname ThemeNum, kStruct.Language SelLang)
        {
            // MainTheme Default
            ResourceDictionary CodiTheme = new ResourceDictionary();
            // RALRAREX and BrareRen get their own theme files; every other OEMname uses
            // MainTheme.xaml.
            switch (ThemeNum)
            {
                case OEMname.RALRAREX:
                    CodiTheme.Source = new Uri("/DSP.Controls;component/Themes/oemTheme.xaml", UriKind.RelativeOrAbsolute);
                    break;
                case OEMname.BrareRen:
                    CodiTheme.Source = new Uri("/DSP.Controls;component/Themes/vaTheme.xaml", UriKind.RelativeOrAbsolute);
                    break;
                default:
                    CodiTheme.Source = new Uri("/DSP.Controls;component/Themes/MainTheme.xaml", UriKind.RelativeOrAbsolute);
                    break;
            }

            ResourceDictionary langSource = new ResourceDictionary();
            // Thai loads LangTHA.xaml; every other language falls back to English.
            if (SelLang == kStruct.Language.Thai)
            {
                langSource.Source = new Uri("/DSP.Controls;component/Themes/LangTHA.xaml", UriKind.RelativeOrAbsolute); ;
            }
            else
            {
                langSource.Source = new Uri("/DSP.Controls;component/Themes/LangENG.xaml", UriKind.RelativeOrAbsolute); ;
            }

            ResourceDictionary knobTmp = new ResourceDictionary();
            knobTmp.Source = new Uri("/DSP.Controls;component/Knob/KnobDialCustomStyle.xaml", UriKind.RelativeOrAbsolute); ;

            ResourceDictionary dictionary = new ResourceDictionary();
            dictionary.Source = new Uri("/DSP.Controls;component/DictionaryControl.xaml", UriKind.RelativeOrAbsolute);
            // Drops the keyed entries loaded from DictionaryControl.xaml; of the three
            // dictionaries merged next, the later one wins on a shared key, so knob overrides
            // language, which overrides theme.
            dictionary.Clear();
            dictionary.MergedDictionaries.Add(CodiTheme);
            dictionary.MergedDictionaries.Add(langSource);
            dictionary.MergedDictionaries.Add(knobTmp);

            // Clearing first means each call replaces the previous theme rather than stacking on
            // it.
            App.Current.Resources.Clear();
            App.Current.Resources.MergedDictionaries.Add(dictionary);

            return dictionary;
        }
    }
}
