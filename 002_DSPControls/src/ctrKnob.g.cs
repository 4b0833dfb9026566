#pragma warning disable 1591

namespace DSP.Controls {
    
    
    /// <summary>
    /// ctrKnob
    /// </summary>
    public partial class ctrKnob : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 12 "..\..\ctrknob.xaml"
        internal System.Windows.Shapes.Ellipse _ellipseOuterDial;
        
        #line default
        #line hidden

        #line 17 "..\..\ctrknob.xaml"
        internal System.Windows.Controls.Image imgLine;


        #line default
        #line hidden

        #line 18 "..\..\ctrknob.xaml"
        internal System.Windows.Media.RotateTransform imgAng;

        #line default
        #line hidden

        
        #line 22 "..\..\ctrknob.xaml"
        internal System.Windows.Controls.Grid _grid;

        #line default
        #line hidden

        #line 25 "..\..\ctrknob.xaml"
        internal System.Windows.Media.GradientStop KnobC;

        #line default
        #line hidden

        #line 26 "..\..\ctrknob.xaml"
        internal System.Windows.Shapes.Line linValue;

        
        
        #line 26 "..\..\ctrknob.xaml"
        internal System.Windows.Media.RotateTransform knobAngle;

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
            System.Uri resourceLocater = new System.Uri("/DSP.Controls;component/ctrknob.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\ctrknob.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.5.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 8 "..\..\ctrknob.xaml"
            ((DSP.Controls.ctrKnob)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.UserControl_MouseDown);
            
            #line default
            #line hidden
            
            #line 9 "..\..\ctrknob.xaml"
            ((DSP.Controls.ctrKnob)(target)).MouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.UserControl_MouseWheel);
            
            #line default
            #line hidden
            
            #line 9 "..\..\ctrknob.xaml"
            ((DSP.Controls.ctrKnob)(target)).MouseMove += new System.Windows.Input.MouseEventHandler(this.UserControl_MouseMove);
            
            #line default
            #line hidden
            
            #line 9 "..\..\ctrknob.xaml"
            ((DSP.Controls.ctrKnob)(target)).MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.UserControl_MouseLeftButtonUp);
            
            #line default
            #line hidden
            
            #line 9 "..\..\ctrknob.xaml"
            ((DSP.Controls.ctrKnob)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.UserControl_MouseLeftButtonDown);
            
            #line default
            #line hidden
            
            #line 9 "..\..\ctrknob.xaml"
            ((DSP.Controls.ctrKnob)(target)).PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.UserControl_PreviewMouseLeftButtonDown);
            
            #line default
            #line hidden
            
            #line 9 "..\..\ctrknob.xaml"
            ((DSP.Controls.ctrKnob)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.UserControl_PreviewMouseDown);
            
            #line default
            #line hidden
            break;
            case 2:
            this._ellipseOuterDial = ((System.Windows.Shapes.Ellipse)(target));
            return;
            case 3:
            this.imgLine = ((System.Windows.Controls.Image)(target));
            return;
            case 4:
            this.imgAng = ((System.Windows.Media.RotateTransform)(target));
            return;
            case 5:
            this._grid = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.KnobC = ((System.Windows.Media.GradientStop)(target));
            return;
            case 7:
            this.linValue = ((System.Windows.Shapes.Line)(target));
            return;
            case 8:
            this.knobAngle = ((System.Windows.Media.RotateTransform)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
