#pragma warning disable 1591

namespace DSP.Controls {
    
    
    /// <summary>
    /// ctrSAinput
    /// </summary>
    public partial class ctrSAinput : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 107 "..\..\ctrsainput.xaml"
        internal System.Windows.Controls.TextBox txtCHname;

        #line default
        #line hidden

        #line 108 "..\..\ctrsainput.xaml"
        internal System.Windows.Controls.Button cmdPH;

        #line default
        #line hidden
        
        #line 109 "..\..\ctrsainput.xaml"
        internal System.Windows.Controls.Button cmdIden;

        #line default
        #line hidden

        #line 110 "..\..\ctrsainput.xaml"
        internal System.Windows.Controls.StackPanel fncDSP;

        #line default
        #line hidden

        #line 112 "..\..\ctrsainput.xaml"
        internal System.Windows.Controls.Button cmdEQ;

        #line default
        #line hidden

        #line 113 "..\..\ctrsainput.xaml"
        internal System.Windows.Controls.Button cmdDSP;

        #line default
        #line hidden

        #line 117 "..\..\ctrsainput.xaml"
        internal System.Windows.Controls.ComboBox cboLink;

        #line default
        #line hidden
        
        #line 123 "..\..\ctrsainput.xaml"
        internal System.Windows.Controls.Button cmdMute;

        #line default
        #line hidden
        
        #line 126 "..\..\ctrsainput.xaml"
        internal ctrSliderLabel sldGain;

        #line default
        #line hidden

        #line 129 "..\..\ctrsainput.xaml"
        internal ctrLevelMeter vuCH;

        #line default
        #line hidden
        
        #line 130 "..\..\ctrsainput.xaml"
        internal System.Windows.Controls.TextBlock txtDB;

        #line default
        #line hidden
        
        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.5.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/DSP.Controls;component/ctrsainput.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\ctrsainput.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.5.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.5.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 104 "..\..\ctrsainput.xaml"
            ((DSP.Controls.ctrSAinput)(target)).Loaded += new System.Windows.RoutedEventHandler(this.UserControl_Loaded);
            
            #line default
            #line hidden
            break;
            case 2:
            this.txtCHname = ((System.Windows.Controls.TextBox)(target));
            
            #line 107 "..\..\ctrsainput.xaml"
            this.txtCHname.LostFocus += new System.Windows.RoutedEventHandler(this.txtCHname_LostFocus);
            
            #line default
            #line hidden
            
            #line 107 "..\..\ctrsainput.xaml"
            this.txtCHname.KeyDown += new System.Windows.Input.KeyEventHandler(this.txtCHname_KeyDown);
            
            #line default
            #line hidden
            return;
            case 3:
            this.cmdPH = ((System.Windows.Controls.Button)(target));
            
            #line 108 "..\..\ctrsainput.xaml"
            this.cmdPH.Click += new System.Windows.RoutedEventHandler(this.cmdPH_Click);
            
            #line default
            #line hidden
            return;
            case 4:
            this.cmdIden = ((System.Windows.Controls.Button)(target));
            
            #line 109 "..\..\ctrsainput.xaml"
            this.cmdIden.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.cmdIden_MouseDown);
            
            #line default
            #line hidden
            
            #line 109 "..\..\ctrsainput.xaml"
            this.cmdIden.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.cmdIden_MouseUp);
            
            #line default
            #line hidden
            return;
            case 5:
            this.fncDSP = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 6:
            this.cmdEQ = ((System.Windows.Controls.Button)(target));
            
            #line 112 "..\..\ctrsainput.xaml"
            this.cmdEQ.Click += new System.Windows.RoutedEventHandler(this.cmdEQ_Click);
            
            #line default
            #line hidden
            return;
            case 7:
            this.cmdDSP = ((System.Windows.Controls.Button)(target));
            
            #line 113 "..\..\ctrsainput.xaml"
            this.cmdDSP.Click += new System.Windows.RoutedEventHandler(this.cmdDSP_Click);
            
            #line default
            #line hidden
            return;
            case 8:
            this.cboLink = ((System.Windows.Controls.ComboBox)(target));
            
            #line 117 "..\..\ctrsainput.xaml"
            this.cboLink.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cboLink_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 9:
            this.cmdMute = ((System.Windows.Controls.Button)(target));
            
            #line 123 "..\..\ctrsainput.xaml"
            this.cmdMute.Click += new System.Windows.RoutedEventHandler(this.cmdMute_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            this.sldGain = ((DSP.Controls.ctrSliderLabel)(target));
            return;
            case 11:
            this.vuCH = ((DSP.Controls.ctrLevelMeter)(target));
            return;
            case 12:
            this.txtDB = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
