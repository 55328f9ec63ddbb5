/*
 * Checks the greyscale-to-normal-map effect through the stub Paint.NET API. Each render test
 * builds a 3 × 2 surface whose red channel holds a height and whose alpha holds the pixel index,
 * runs the effect with amplitude 51 and the chosen invert flags, and compares the output pixels.
 * AssertPixel expects that alpha to come through unchanged, as x + 3y. The other tests check the
 * dialog's properties, labels and range, the window title, and the registration and support
 * details.
 */
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.PropertySystem;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using UntitledEffect;
using Xunit;
using static PaintDotNet.IndirectUI.ControlInfoPropertyNames;
using Names = UntitledEffect.UntitledEffectPlugin.PropertyNames;

public class EffectTests
{
  const string Title = "Greyscale to normal map";

  // k = 51 / 255: at (0, 0) n = (-4, -8, 1) / 9, at (1, 0) n = (4, 8, 1) / 9.
  static Surface Render(string inverts = "", int startIndex = 0, int length = 2, bool cancel = false)
  {
    var effect = new UntitledEffectPlugin();
    var props = effect.CreatePropertyCollection();
    props[Names.Amount1].Value = 51;
    props[Names.Amount2].Value = inverts.Contains("x");
    props[Names.Amount3].Value = inverts.Contains("y");
    props[Names.Amount4].Value = inverts.Contains("z");
    // Row 0 is 100, 120, 100 and row 1 is 140, 80, 0; at (0, 0) the rise is 20 to the right and 40
    // downward, which k = 0.2 turns into the 4 and 8 of the normal.
    byte[] heights = { 100, 120, 100, 140, 80, 0 };
    Surface src = new Surface(3, 2), dst = new Surface(3, 2);
    for (int i = 0; i < 6; i++)
      src[i % 3, i / 3] = new ColorBgra { R = heights[i], A = (byte)i };
    effect.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(src));
    if (cancel)
      effect.RequestCancel();
    // The first rectangle is column 0 and the second covers columns 1 and 2, so startIndex and
    // length choose which columns get drawn.
    effect.Render(new[] { new Rectangle(0, 0, 1, 2), new Rectangle(1, 0, 2, 2) }, startIndex, length);
    return dst;
  }

  static void AssertPixel(Surface s, int x, int y, int r, int g, int b)
    => Assert.Equal(new ColorBgra { R = (byte)r, G = (byte)g, B = (byte)b, A = (byte)(x + 3 * y) }, s[x, y]);

  [Fact]
  public void RendersNormalsFromRedHeightsWithFlatLastRowAndColumn()
  {
    var dst = Render();
    AssertPixel(dst, 0, 0, 70, 14, 141);
    AssertPixel(dst, 1, 0, 184, 240, 141);
    AssertPixel(dst, 2, 0, 128, 128, 255);
    AssertPixel(dst, 0, 1, 128, 128, 255);
  }

  [Fact]
  public void InvertFlagsFlipTheirOwnComponent() => AssertPixel(Render("xz"), 0, 0, 184, 14, 113);

  [Fact]
  public void RendersOnlyTheGivenRoisAndStopsWhenCancelled()
  {
    var second = Render(startIndex: 1, length: 1);
    Assert.Equal(default(ColorBgra), second[0, 0]);
    AssertPixel(second, 1, 0, 184, 240, 141);
    Assert.Equal(default(ColorBgra), Render(length: 0)[0, 0]);
    // Cancelling before Render leaves (1, 0) unwritten; only that pixel is checked here.
    Assert.Equal(default(ColorBgra), Render(cancel: true)[1, 0]);
  }

  [Fact]
  public void BuildsTheDialog()
  {
    var effect = new UntitledEffectPlugin();
    var props = effect.CreatePropertyCollection();
    var ui = effect.CreateConfigUI(props);
    // Amplitude has only a display name and defaults to 25; each invert flag has only a
    // description and starts false.
    Assert.Equal(new[] { "Amplitude||25", "|Invert X|False", "|Invert Y|False", "|Invert Z|False" },
      props.Select(p => $"{ui.GetPropertyControlValue(p.Name, DisplayName)}|{ui.GetPropertyControlValue(p.Name, Description)}|{p.Value}"));
    var amplitude = (Int32Property)props[Names.Amount1];
    Assert.Equal(new[] { 0, 100 }, new[] { amplitude.MinValue, amplitude.MaxValue });
    Assert.Throws<ArgumentOutOfRangeException>(() => amplitude.Value = 101);
    Assert.Equal(Title, effect.CreateWindowProperties()[WindowTitle].Value);
  }

  [Fact]
  public void RegistersUnderAdvancedWithSupportInfo()
  {
    var effect = new UntitledEffectPlugin();
    var attribute = typeof(UntitledEffectPlugin).GetCustomAttribute<PluginSupportInfoAttribute>();
    var info = (IPluginSupportInfo)Activator.CreateInstance(attribute.Type);
    Assert.Equal(new object[] { Title, "Advanced", EffectFlags.Configurable, null, Title, Title, "The authors",
      "Copyright (c) the authors", new Version(1, 0, 0, 0), new Uri("http://www.getpaint.net/redirect/plugins.html") },
      new object[] { effect.Name, effect.SubMenuName, effect.EffectFlags, effect.Image, attribute.DisplayName,
      info.DisplayName, info.Author, info.Copyright, info.Version, info.WebsiteUri });
  }
}
