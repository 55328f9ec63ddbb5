// Stand-in for Paint.NET's effect API: only the members that the effect and the example host call.
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PaintDotNet
{
  public interface IPluginSupportInfo
  {
    string Author { get; }
    string Copyright { get; }
    string DisplayName { get; }
    Version Version { get; }
    Uri WebsiteUri { get; }
  }

  public class PluginSupportInfoAttribute : Attribute
  {
    public PluginSupportInfoAttribute(Type type) { Type = type; }
    public Type Type { get; }
    public string DisplayName { get; set; }
  }

  public struct ColorBgra { public byte B, G, R, A; }

  public class Surface
  {
    private readonly ColorBgra[,] pixels;
    public Surface(int width, int height) { pixels = new ColorBgra[width, height]; }
    public int Width => pixels.GetLength(0);
    public int Height => pixels.GetLength(1);
    public ColorBgra this[int x, int y] { get => pixels[x, y]; set => pixels[x, y] = value; }
  }

  public class RenderArgs
  {
    public RenderArgs(Surface surface) { Surface = surface; }
    public Surface Surface { get; }
  }
}

namespace PaintDotNet.PropertySystem
{
  public class Property
  {
    public Property(object name, object value) { Name = name.ToString(); Value = value; }
    public string Name { get; }
    public object Value { get; set; }
  }

  public class Int32Property : Property
  {
    public readonly int MinValue, MaxValue;

    public Int32Property(object name, int value, int min, int max) : base(name, value) { MinValue = min; MaxValue = max; }

    public new int Value
    {
      get => (int)base.Value;
      set
      {
        if (value < MinValue || value > MaxValue)
          throw new ArgumentOutOfRangeException(Name, value, $"{Name} must be {MinValue}..{MaxValue}.");
        base.Value = value;
      }
    }
  }

  public class BooleanProperty : Property
  {
    public BooleanProperty(object name, bool value) : base(name, value) { }
    public new bool Value { get => (bool)base.Value; set => base.Value = value; }
  }

  public class PropertyCollection : List<Property>
  {
    public PropertyCollection(IEnumerable<Property> props) : base(props) { }
    public Property this[object name] => Find(p => p.Name == name.ToString());
  }
}

namespace PaintDotNet.IndirectUI
{
  public enum ControlInfoPropertyNames { DisplayName, Description, WindowTitle }

  public class ControlInfo : Dictionary<string, object>
  {
    public void SetPropertyControlValue(object propertyName, ControlInfoPropertyNames key, object value)
      => this[propertyName + "." + key] = value;

    public object GetPropertyControlValue(object propertyName, ControlInfoPropertyNames key)
      => TryGetValue(propertyName + "." + key, out object value) ? value : null;
  }
}

namespace PaintDotNet.Effects
{
  public enum EffectFlags { None, Configurable }

  public class PropertyBasedEffectConfigToken
  {
    private readonly PropertyCollection props;
    public PropertyBasedEffectConfigToken(PropertyCollection props) { this.props = props; }
    public Property GetProperty(object name) => props[name];
  }

  public abstract class PropertyBasedEffect
  {
    protected PropertyBasedEffect(string name, Image image, string subMenuName, EffectFlags flags)
    {
      Name = name;
      Image = image;
      SubMenuName = subMenuName;
      EffectFlags = flags;
    }

    public string Name { get; }
    public Image Image { get; }
    public string SubMenuName { get; }
    public EffectFlags EffectFlags { get; }
    public bool IsCancelRequested { get; private set; }
    protected RenderArgs DstArgs { get; private set; }
    protected RenderArgs SrcArgs { get; private set; }

    public PropertyCollection CreatePropertyCollection() => OnCreatePropertyCollection();
    public ControlInfo CreateConfigUI(PropertyCollection props) => OnCreateConfigUI(props);

    public PropertyCollection CreateWindowProperties()
    {
      var props = new PropertyCollection(new[] { new Property(ControlInfoPropertyNames.WindowTitle, Name) });
      OnCustomizeConfigUIWindowProperties(props);
      return props;
    }

    public void SetRenderInfo(PropertyBasedEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs)
    {
      DstArgs = dstArgs;
      SrcArgs = srcArgs;
      OnSetRenderInfo(token, dstArgs, srcArgs);
    }

    public void Render(Rectangle[] rois, int startIndex, int length) => OnRender(rois, startIndex, length);
    public void RequestCancel() => IsCancelRequested = true;

    /// <summary>
    /// This stub ignores props and returns an empty ControlInfo, so a caller gets no labels from
    /// it; Paint.NET's version builds a default control for each property.
    /// </summary>
    public static ControlInfo CreateDefaultConfigUI(PropertyCollection props) => new ControlInfo();

    protected abstract PropertyCollection OnCreatePropertyCollection();
    protected abstract ControlInfo OnCreateConfigUI(PropertyCollection props);
    protected virtual void OnSetRenderInfo(PropertyBasedEffectConfigToken newToken, RenderArgs dstArgs, RenderArgs srcArgs) { }
    protected virtual void OnCustomizeConfigUIWindowProperties(PropertyCollection props) { }
    protected abstract void OnRender(Rectangle[] rois, int startIndex, int length);
  }
}
