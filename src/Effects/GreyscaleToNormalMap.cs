/*
 * Builds a Paint.NET effect that reads the red channel of the source image as a height field and
 * writes a surface normal for each pixel, encoded in RGB. OnCreatePropertyCollection declares an
 * integer amplitude (0–100, default 25) and three inversion flags, and OnCreateConfigUI labels
 * them. OnSetRenderInfo copies the chosen values into fields. OnRender calls Render for each
 * rectangle it is given, and Render reads those fields, so settings apply only after
 * OnSetRenderInfo has run. PluginSupportInfo reads its metadata from assembly attributes.
 */
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.PropertySystem;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace UntitledEffect
{
  public class PluginSupportInfo : IPluginSupportInfo
  {
    public string Author
    {
      get
      {
        // Takes the first matching assembly attribute; the [0] index throws if the assembly does
        // not carry it, and the same holds for the two properties below.
        return ((AssemblyCopyrightAttribute)GetType().Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright;
      }
    }

    public string Copyright
    {
      get
      {
        return ((AssemblyDescriptionAttribute)GetType().Assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0]).Description;
      }
    }

    public string DisplayName
    {
      get
      {
        return ((AssemblyProductAttribute)GetType().Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0]).Product;
      }
    }

    public Version Version
    {
      get
      {
        return GetType().Assembly.GetName().Version;
      }
    }

    public Uri WebsiteUri
    {
      get
      {
        return new Uri("http://www.getpaint.net/redirect/plugins.html");
      }
    }
  }

  [PluginSupportInfo(typeof(PluginSupportInfo), DisplayName = "Greyscale to normal map")]
  public class UntitledEffectPlugin : PropertyBasedEffect
  {
    /// <summary>
    /// Keys for the settings: OnCreateConfigUI shows Amount1 as Amplitude and Amount2 to Amount4 as
    /// the X, Y and Z inversions.
    /// </summary>
    public enum PropertyNames
    {
      Amount1,
      Amount2,
      Amount3,
      Amount4
    }

    public static string StaticName
    {
      get
      {
        return "Greyscale to normal map";
      }
    }

    public static Image StaticIcon
    {
      get
      {
        return null;
      }
    }

	/// <summary>
	/// These defaults match the property defaults, and OnSetRenderInfo overwrites all four before
	/// rendering.
	/// </summary>
	private int Amplitude = 25;
    private bool InvertX = false;
    private bool InvertY = false;
    private bool InvertZ = false;

	private struct Vector3f
    {
        public float x, y, z;

        public Vector3f(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3f Cross(Vector3f p)
        {
            return new Vector3f(y * p.z - z * p.y, z * p.x - x * p.z, x * p.y - y * p.x);
        }

		/// <summary>
		/// Scales the vector to unit length in place. A zero vector would give NaN, but Render
		/// never passes one, because its cross products always have z equal to 1.
		/// </summary>
		public void Normalize()
		{
			float f = (float)Math.Sqrt(x*x+y*y+z*z);
			x /= f;
			y /= f;
			z /= f;
		}
    }

    public UntitledEffectPlugin()
      : base(StaticName, StaticIcon, "Advanced", EffectFlags.Configurable)
    {
    }

    protected override PropertyCollection OnCreatePropertyCollection()
    {
      List<Property> props = new List<Property>();

      props.Add(new Int32Property(PropertyNames.Amount1, 25, 0, 100));
      props.Add(new BooleanProperty(PropertyNames.Amount2, false));
      props.Add(new BooleanProperty(PropertyNames.Amount3, false));
      props.Add(new BooleanProperty(PropertyNames.Amount4, false));

      return new PropertyCollection(props);
    }

    protected override PaintDotNet.IndirectUI.ControlInfo OnCreateConfigUI(PropertyCollection props)
    {
      PaintDotNet.IndirectUI.ControlInfo configUI = CreateDefaultConfigUI(props);

      configUI.SetPropertyControlValue(PropertyNames.Amount1, PaintDotNet.IndirectUI.ControlInfoPropertyNames.DisplayName, "Amplitude");
      configUI.SetPropertyControlValue(PropertyNames.Amount2, PaintDotNet.IndirectUI.ControlInfoPropertyNames.DisplayName, string.Empty);
      configUI.SetPropertyControlValue(PropertyNames.Amount2, PaintDotNet.IndirectUI.ControlInfoPropertyNames.Description, "Invert X");
      configUI.SetPropertyControlValue(PropertyNames.Amount3, PaintDotNet.IndirectUI.ControlInfoPropertyNames.DisplayName, string.Empty);
      configUI.SetPropertyControlValue(PropertyNames.Amount3, PaintDotNet.IndirectUI.ControlInfoPropertyNames.Description, "Invert Y");
      configUI.SetPropertyControlValue(PropertyNames.Amount4, PaintDotNet.IndirectUI.ControlInfoPropertyNames.DisplayName, string.Empty);
      configUI.SetPropertyControlValue(PropertyNames.Amount4, PaintDotNet.IndirectUI.ControlInfoPropertyNames.Description, "Invert Z");

      return configUI;
    }

    protected override void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs)
    {
      Amplitude = ((Int32Property)newToken.GetProperty(PropertyNames.Amount1)).Value;
      InvertX = ((BooleanProperty)newToken.GetProperty(PropertyNames.Amount2)).Value;
      InvertY = ((BooleanProperty)newToken.GetProperty(PropertyNames.Amount3)).Value;
      InvertZ = ((BooleanProperty)newToken.GetProperty(PropertyNames.Amount4)).Value;
      base.OnSetRenderInfo(newToken, dstArgs, srcArgs);
    }

    protected override void OnCustomizeConfigUIWindowProperties(PropertyCollection props)
    {
      // Change the effect's window title
      props[PaintDotNet.IndirectUI.ControlInfoPropertyNames.WindowTitle].Value = "Greyscale to normal map";
      base.OnCustomizeConfigUIWindowProperties(props);
    }

    protected override void OnRender(Rectangle[] rois, int startIndex, int length)
    {
      if (length == 0)
      {
        return;
      }
      else
      {
        for (int i = startIndex; i < startIndex + length; ++i)
        {
          Render(DstArgs.Surface, SrcArgs.Surface, rois[i]);
        }
      }
    }

    void Render(Surface dst, Surface src, Rectangle rect)
    {
		float Amp = Amplitude;
		// Dividing by 255 makes the full red range of 0–255 span a height of exactly Amplitude
		// pixels; with 25, red 255 becomes height 25.
		Amp /= 255.0f;

		int minX = rect.Left;
      	int minY = rect.Top;
      	int maxY = rect.Bottom;
      	int maxX = rect.Right;

		// Sign factors that flip single components after normalization.
		float nX = InvertX ? -1 : 1;
		float nY = InvertY ? -1 : 1;
		float nZ = InvertZ ? -1 : 1;

      for (int y = minY; y < maxY; y++)
      {
        // Checked once per row; on cancel, the remaining rows of this rectangle are left
        // unwritten.
        if (IsCancelRequested)
          return;
        for (int x = minX; x < maxX; x++)
        {
          ColorBgra CurrentPixel = src[x, y];
			// The last column and row of the whole surface have no right or lower neighbour, so
			// they take the fixed value in the else branch.
			if (x < src.Width - 1 && y < src.Height - 1)
			{
				float ax = x;
				float ay = y;
				float az = Amp * CurrentPixel.R;

				float bx = x + 1;
				float by = y;
				float bz = Amp * src[x + 1, y].R;

				float cx = x;
				float cy = y + 1;
				float cz = Amp * src[x, y + 1].R;

				// The edges to the right and lower neighbours are (1, 0, dzx) and (0, 1, dzy).
				// Their cross product is (-dzx, -dzy, 1), the upward normal of the local slope.
				Vector3f v1 = new Vector3f(bx-ax, by-ay, bz-az);
				Vector3f v2 = new Vector3f(cx-ax, cy-ay, cz-az);
				Vector3f cross = v1.Cross(v2);
				cross.Normalize();
				cross.x *= nX;
				cross.y *= nY;
				cross.z *= nZ;

				// Maps each component from [-1, 1] to 0–255 and truncates, so a flat area (0, 0,
				// 1) gives 127, 127, 255. With amplitude 25 and a right neighbour 100 levels
				// redder, dzx is about 9.8, which gives roughly R 0, G 127, B 140.
				CurrentPixel.R = (byte)((cross.x + 1)*.5f*255.0f);
				CurrentPixel.G = (byte)((cross.y + 1)*.5f*255.0f);
				CurrentPixel.B = (byte)((cross.z + 1)*.5f*255.0f);
			}
			else
			{
				// Edge pixels get a fixed upward normal that ignores the inversion flags.
				CurrentPixel.R = 128;
				CurrentPixel.G = 128;
				CurrentPixel.B = 255;
			}

          // Alpha is carried over unchanged from the source pixel.
          dst[x, y] = CurrentPixel;
        }
      }
    }
  }
}
