/*
 * ToolStrip that keeps each item's source image and shows it at one square size, 16, 24 or 32
 * pixels, or unscaled. AssignImage records the source and, outside an update bracket, reapplies
 * all images. BeginUpdateImages and EndUpdateImages batch assignments into one pass with layout
 * suspended. SetAutoSize chooses the size from the screen DPI. Scaled bitmaps the strip made
 * itself are tracked and disposed when replaced; images passed in by callers are not disposed
 * here.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Seldeza.XSystem.MultipleImageToolStrip
{
	public enum ImageSize
	{
		Images16,
		Images24,
		Images32,
		ImagesOriginalSize
	}

	/// <summary>
	/// ToolStrip, der die Bilder seiner Einträge in der gewählten Größe anzeigt.
	/// </summary>
	public class MultipleImageToolStrip : ToolStrip
	{
		/// <summary>
		/// Source image per item as assigned; the image shown on the item may be a scaled copy of
		/// it.
		/// </summary>
		private readonly Dictionary<ToolStripItem, Image> _images = new Dictionary<ToolStripItem, Image>();
		/// <summary>
		/// Bitmaps made by scaling; only these are disposed when an item's image is replaced.
		/// </summary>
		private readonly HashSet<Image> _createdImages = new HashSet<Image>();
		private bool _updating;

		public MultipleImageToolStrip()
		{ ImageSize = ImageSize.Images16; }

		public MultipleImageToolStrip DefaultImageProvider { get; set; }

		public ImageSize ImageSize { get; set; }

		public bool UseUnknownImageSizeIcon { get; set; }

		public void BeginUpdateImages()
		{ _updating = true;
		  SuspendLayout();
		}

		/// <summary>
		/// Outside a BeginUpdateImages/EndUpdateImages bracket every call rescales all items, so
		/// bulk assignments belong inside one.
		/// </summary>
		public void AssignImage( ToolStripItem item, Image image )
		{ _images[item] = image;
		  if ( !_updating )
		  { ApplyImages(); }
		}

		public void EndUpdateImages()
		{ _updating = false;
		  ApplyImages();
		  ResumeLayout();
		}

		/// <summary>
		/// Bildgröße nach der Bildschirmauflösung wählen und die Leiste daran anpassen.
		/// </summary>
		/// <returns>gewählte Bildgröße</returns>
		public ImageSize SetAutoSize()
		{ if ( ImageSize != ImageSize.ImagesOriginalSize )
		  { float dpi;
			using ( Graphics g = CreateGraphics() )
			{ dpi = g.DpiX; }
			// Scales from the current size: Images16 at 144 dpi gives 16*144/96 = 24, so Images24;
			// at 120 dpi 20 stays Images16. A second call at 144 dpi starts from 24, gives 36 and
			// moves to Images32.
			int pixel = (int) ( GetPixelSize( ImageSize ) * dpi / 96 );
			ImageSize = pixel >= 32 ? ImageSize.Images32 : ( pixel >= 24 ? ImageSize.Images24 : ImageSize.Images16 );
			int size = GetPixelSize( ImageSize );
			ImageScalingSize = new Size( size, size );
		  }
		  ApplyImages();
		  AutoSize = true;
		  return ImageSize;
		}

		private static int GetPixelSize( ImageSize imageSize )
		{ switch ( imageSize )
		  { case ImageSize.Images24 : return 24;
			case ImageSize.Images32 : return 32;
		  }
		  return 16;
		}

		private void ApplyImages()
		{ foreach ( ToolStripItem item in Items )
		  { Image image;
			// Items without an assigned image are skipped, unless UseUnknownImageSizeIcon gives
			// them a blank 1x1 bitmap.
			if ( !_images.TryGetValue( item, out image ) )
			{ if ( !UseUnknownImageSizeIcon )
			  { continue; }
			  image = new Bitmap( 1, 1 );
			}
			if ( ImageSize != ImageSize.ImagesOriginalSize )
			{ int size = GetPixelSize( ImageSize );
			  // A fresh scaled copy is made on every pass, even if the item already shows one of
			  // that size.
			  image = new Bitmap( image, size, size );
			  _createdImages.Add( image );
			}
			Image previous = item.Image;
			item.Image = image;
			// The old bitmap is disposed only after the item shows the new one, and only if the
			// strip created it.
			if ( previous != null && _createdImages.Remove( previous ) )
			{ previous.Dispose(); }
		  }
		}
	}
}
