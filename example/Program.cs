// Example host: does Paint.NET's part with the plug-in, on an image file.
using PaintDotNet;
using PaintDotNet.Effects;
using PaintDotNet.PropertySystem;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using static PaintDotNet.IndirectUI.ControlInfoPropertyNames;

static class Program
{
  static int Main(string[] args)
  {
    if (args.Length < 2)
    {
      Console.WriteLine("usage: Example.exe <input image> <output.png> [amplitude] [letters among x, y, z]");
      return 1;
    }
    // Takes the first type in the GreyscaleToNormalMap assembly that derives from
    // PropertyBasedEffect; First throws if there is none.
    var type = Assembly.Load("GreyscaleToNormalMap").GetTypes().First(t => t.IsSubclassOf(typeof(PropertyBasedEffect)));
    var effect = (PropertyBasedEffect)Activator.CreateInstance(type);
    // The support details come from a separate type named by the effect's
    // PluginSupportInfoAttribute, built with its parameterless constructor.
    var info = (IPluginSupportInfo)Activator.CreateInstance(type.GetCustomAttribute<PluginSupportInfoAttribute>().Type);
    Console.WriteLine($"{effect.SubMenuName} > {effect.Name}\n{info.DisplayName} {info.Version}, {info.Author}, {info.Copyright}, {info.WebsiteUri}");
    var props = effect.CreatePropertyCollection();
    var ui = effect.CreateConfigUI(props);
    Console.WriteLine(effect.CreateWindowProperties()[WindowTitle].Value);
    foreach (var p in props)
    {
      // In the tests, amplitude has only a DisplayName and each invert flag only a Description
      // such as "Invert X", so this takes whichever is set.
      var label = (string)(ui.GetPropertyControlValue(p.Name, Description) ?? ui.GetPropertyControlValue(p.Name, DisplayName));
      // A Boolean is switched on when the upper-cased fourth argument holds its label's last
      // letter, so "xz" turns on Invert X and Invert Z.
      if (p is BooleanProperty)
        p.Value = args.Length > 3 && args[3].ToUpper().Contains(label.Last());
      else if (args.Length > 2)
        try { ((Int32Property)p).Value = int.Parse(args[2]); }
        catch (ArgumentOutOfRangeException e) { Console.Error.WriteLine(e.Message); return 1; }
      Console.WriteLine($"  {label}: {p.Value}");
    }
    var input = new Bitmap(args[0]);
    int w = input.Width, h = input.Height;
    Surface src = new Surface(w, h), dst = new Surface(w, h);
    // Walks the pixels in row order: with w = 3, i = 4 gives x = 1, y = 1.
    for (int i = 0; i < w * h; i++)
    {
      var c = input.GetPixel(i % w, i / w);
      src[i % w, i / w] = new ColorBgra { B = c.B, G = c.G, R = c.R, A = c.A };
    }
    // SetRenderInfo must come before Render, since it stores the surfaces the effect reads and
    // writes.
    effect.SetRenderInfo(new PropertyBasedEffectConfigToken(props), new RenderArgs(dst), new RenderArgs(src));
    effect.Render(new[] { new Rectangle(0, 0, w, h) }, 0, 1);
    var output = new Bitmap(w, h);
    for (int i = 0; i < w * h; i++)
    {
      var c = dst[i % w, i / w];
      output.SetPixel(i % w, i / w, Color.FromArgb(c.A, c.R, c.G, c.B));
    }
    output.Save(args[1]);
    return 0;
  }
}
