/*
 * Maps a model ID to a relative resource Uri for its image in DSP.Controls; any ID other than 7 or
 * 49 yields null.
 */
using System;


namespace DSP.Controls.Images {
  internal class ImageManager {
    public static Uri ModelImage(int ModelID) {
      switch (ModelID) {
        case 7:
          return new Uri("/DSP.Controls;component/Images/dsp4x4.png", UriKind.Relative);
        case 49:
          return new Uri("/DSP.Controls;component/Images/DMR022-LINE.png", UriKind.Relative);
      }
      return null;
    }
  }
}
