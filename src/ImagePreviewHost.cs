/*
 * Hosts child visuals that the owning window redraws: each render passes the collection and the
 * element's current size to RenderPreview, and the two overrides expose those visuals to WPF.
 */
using System.Windows;
using System.Windows.Media;

namespace App.Printing {
    public class ImagePreviewHost : FrameworkElement {
        public CollageWindow OwnerWindow;
        private VisualCollection visuals;

        // Provide a required override for the VisualChildrenCount property.
        protected override int VisualChildrenCount {
            get { return visuals.Count; }
        }

        // Provide a required override for the GetVisualChild method.
        protected override System.Windows.Media.Visual GetVisualChild(int index) {
            return visuals[index];
        }

        protected override void OnRender(DrawingContext drawingContext) {
            // Without an owner window nothing is drawn and the previous visuals stay.
            if (OwnerWindow != null) {
                OwnerWindow.RenderPreview(visuals, this.ActualWidth, this.ActualHeight);
            }
            
        }

        public ImagePreviewHost() : base() {
            visuals = new VisualCollection(this);            
        }

    }
}
