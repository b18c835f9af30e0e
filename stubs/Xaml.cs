// Stand-in for Silverlight's XAML parser (Application.LoadComponent), DataTemplate and binding
// engine: builds the objects of an embedded XAML file onto the given root, wires its events to the
// root's methods, resolves StaticResource and evaluates one-segment bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows
{
    public class DataTemplate : DependencyObject
    {
        internal XElement Content;
        internal object Root;
        internal List<object> Chain;

        public DependencyObject LoadContent()
        {
            return XamlLoader.LoadTemplate(this);
        }
    }
}

namespace System.Windows.Markup
{
    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] Presentation = { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation" };

        /// <summary>The phone theme's resources that the views use.</summary>
        static readonly ResourceDictionary Theme = new ResourceDictionary
        {
            { "PhoneFontFamilyNormal", new FontFamily("Segoe WP") },
            { "PhoneFontSizeNormal", 20.0 },
            { "PhoneForegroundBrush", new SolidColorBrush(Colors.White) },
        };

        class Scope
        {
            public object Root;
            public Dictionary<string, object> Names = new Dictionary<string, object>();
            public List<object> Chain = new List<object>();
        }

        internal static void Load(object component, Uri uri)
        {
            string[] parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            var scope = new Scope { Root = component };
            if (component is FrameworkElement fe) fe.Names = scope.Names;
            Fill(component, Read(assembly, parts[1]), scope);
        }

        internal static XElement Read(Assembly assembly, string file)
        {
            using (var stream = assembly.GetManifestResourceStream(file))
            {
                return stream == null ? null : XElement.Load(stream);
            }
        }

        internal static DependencyObject LoadTemplate(DataTemplate template)
        {
            var scope = new Scope { Root = template.Root, Chain = template.Chain.ToList() };
            var built = Create(template.Content, scope);
            if (built is FrameworkElement fe) fe.Names = scope.Names;
            return (DependencyObject)built;
        }

        static object Create(XElement e, Scope scope)
        {
            var type = TypeOf(e.Name);
            if (type == typeof(DataTemplate)) return new DataTemplate { Content = e.Elements().Single(), Root = scope.Root, Chain = scope.Chain.ToList() };
            object o = Activator.CreateInstance(type);
            if (o is Storyboard storyboard) storyboard.Names = scope.Names;
            Fill(o, e, scope);
            return o;
        }

        static void Fill(object o, XElement e, Scope scope)
        {
            scope.Chain.Add(o);
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (a.Name == X + "Name")
                {
                    scope.Names[a.Value] = o;
                    if (o is FrameworkElement fe) fe.Name = a.Value;
                }
                else if (a.Name.Namespace != X) Set(o, a, scope);
            }
            foreach (var child in e.Elements())
            {
                string name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot < 0)
                {
                    var content = o.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
                    Add(o, o.GetType().GetProperty(content.Name), Create(child, scope), child);
                    continue;
                }
                var owner = TypeOf(child.Name.Namespace + name.Substring(0, dot));
                string property = name.Substring(dot + 1);
                foreach (var item in child.Elements())
                {
                    if (owner.IsInstanceOfType(o)) Add(o, owner.GetProperty(property), Create(item, scope), item);
                    else AddTo(owner.GetMethod("Get" + property).Invoke(null, new[] { o }), Create(item, scope), item);
                }
            }
            scope.Chain.RemoveAt(scope.Chain.Count - 1);
        }

        static void Add(object o, PropertyInfo property, object item, XElement xml)
        {
            if (property.CanWrite && property.PropertyType.IsInstanceOfType(item)) property.SetValue(o, item);
            else AddTo(property.GetValue(o), item, xml);
        }

        static void AddTo(object collection, object item, XElement xml)
        {
            if (collection is IDictionary dictionary) dictionary[(string)xml.Attribute(X + "Key") ?? (string)xml.Attribute(X + "Name")] = item;
            else ((IList)collection).Add(item);
        }

        static void Set(object o, XAttribute a, Scope scope)
        {
            string name = a.Name.LocalName;
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                var owner = TypeOf(a.Name.Namespace + name.Substring(0, dot));
                var dp = (DependencyProperty)owner.GetField(name.Substring(dot + 1) + "Property").GetValue(null);
                ((DependencyObject)o).SetValue(dp, Value(a.Value, dp.PropertyType, scope));
                return;
            }
            var ev = o.GetType().GetEvent(name);
            if (ev != null)
            {
                // A handler whose signature does not fit the event fails here, as on the phone.
                ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, scope.Root, a.Value));
                return;
            }
            var property = o.GetType().GetProperty(name);
            if (property == null) throw new InvalidOperationException("XAML: " + o.GetType().Name + " has no member " + name);
            if (a.Value.StartsWith("{Binding"))
                ((FrameworkElement)o).Bindings.Add(new BindingExpression((FrameworkElement)o, property, ParseBinding(a.Value, scope)));
            else
                property.SetValue(o, Value(a.Value, property.PropertyType, scope));
        }

        static object Value(string text, Type type, Scope scope)
        {
            // StaticResource is the only markup extension recognised here. Others, such as
            // {x:Null}, reach Convert as plain text, where Silverlight would evaluate them.
            if (!text.StartsWith("{StaticResource ")) return Convert(text, type);
            string key = text.Substring(16).TrimEnd('}').Trim();
            object found;
            foreach (var o in Enumerable.Reverse(scope.Chain))
            {
                if (o is FrameworkElement fe && fe.Resources.TryGetValue(key, out found)) return found;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out found)) return found;
            // The theme holds only three keys. Any other key that is missing from the element
            // chain and the application resources makes the dictionary indexer throw
            // KeyNotFoundException, while the phone's theme defines many more resources.
            return Theme[key];
        }

        static Binding ParseBinding(string text, Scope scope)
        {
            var binding = new Binding();
            int depth = 0, start = 8;
            for (int i = start; i < text.Length; i++)
            {
                if (text[i] == '{') depth++;
                if (text[i] == '}') depth--;
                if ((text[i] != ',' || depth != 0) && depth >= 0) continue;
                string[] pair = text.Substring(start, i - start).Split(new[] { '=' }, 2);
                string value = pair[pair.Length - 1].Trim();
                start = i + 1;
                if (value.Length == 0) continue;
                switch (pair.Length == 1 ? "Path" : pair[0].Trim())
                {
                    case "Path": binding.Path = value; break;
                    case "ElementName": binding.ElementName = value; break;
                    case "Mode": binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value); break;
                    case "Converter": binding.Converter = (IValueConverter)Value(value, typeof(IValueConverter), scope); break;
                    // Only Path, ElementName, Mode and Converter are understood. Binding parts
                    // that Silverlight accepts, such as ConverterParameter, Source or
                    // RelativeSource, throw here.
                    default: throw new InvalidOperationException("XAML: unknown binding part " + pair[0]);
                }
            }
            return binding;
        }

        static Type TypeOf(XName name)
        {
            string ns = name.NamespaceName;
            var spaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : Presentation;
            var type = (from space in spaces
                        from assembly in AppDomain.CurrentDomain.GetAssemblies()
                        let t = assembly.GetType(space + "." + name.LocalName)
                        where t != null
                        select t).FirstOrDefault();
            if (type == null) throw new InvalidOperationException("XAML: unknown type " + name);
            return type;
        }

        internal static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Brush))
            {
                if (!text.StartsWith("#")) return new SolidColorBrush((Color)typeof(Colors).GetProperty(text).GetValue(null));
                uint argb = System.Convert.ToUInt32(text.Substring(1), 16) | (text.Length == 7 ? 0xFF000000 : 0);
                return new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            }
            if (type == typeof(Thickness))
            {
                var v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                if (v.Length == 1) v = new[] { v[0], v[0], v[0], v[0] };
                if (v.Length == 2) v = new[] { v[0], v[1], v[0], v[1] };
                return new Thickness(v[0], v[1], v[2], v[3]);
            }
            var fromText = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            if (fromText != null) return fromText.Invoke(new object[] { text });
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace System.Windows.Data
{
    /// <summary>
    /// One binding on one target property: evaluated when the tree is loaded, a template is built, the
    /// DataContext changes or the source raises PropertyChanged for the path; TwoWay writes back.
    /// </summary>
    internal class BindingExpression
    {
        readonly FrameworkElement target;
        readonly PropertyInfo property;
        readonly Binding binding;
        object source;
        bool busy;

        internal BindingExpression(FrameworkElement target, PropertyInfo property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        internal static void Refresh(UIElement e)
        {
            if (e is FrameworkElement fe)
            {
                foreach (var b in fe.Bindings) b.Update();
            }
            foreach (var kid in e.Kids) Refresh(kid);
        }

        internal void Update()
        {
            if (busy) return;
            object next = binding.ElementName != null ? target.FindName(binding.ElementName) : target.DataContext;
            if (next != source)
            {
                if (source is INotifyPropertyChanged old) old.PropertyChanged -= SourceChanged;
                source = next;
                if (source is INotifyPropertyChanged now) now.PropertyChanged += SourceChanged;
            }
            if (source == null) return;
            // The path is a single property name on the source. Silverlight's dotted paths and
            // indexers are not supported here.
            object value = string.IsNullOrEmpty(binding.Path) ? source : source.GetType().GetProperty(binding.Path).GetValue(source);
            if (binding.Converter != null) value = binding.Converter.Convert(value, property.PropertyType, null, CultureInfo.CurrentCulture);
            busy = true;
            try
            {
                property.SetValue(target, To(value, property.PropertyType));
            }
            finally
            {
                busy = false;
            }
        }

        internal void WriteBack(string name)
        {
            // Write-back happens only when the element calls Changed for this property.
            // Silverlight writes TwoWay bindings back whenever the target property changes, and
            // for TextBox.Text when the box loses focus.
            if (busy || binding.Mode != BindingMode.TwoWay || name != property.Name || source == null) return;
            var sourceProperty = source.GetType().GetProperty(binding.Path);
            busy = true;
            try
            {
                sourceProperty.SetValue(source, To(property.GetValue(target), sourceProperty.PropertyType));
            }
            finally
            {
                busy = false;
            }
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == binding.Path) Update();
        }

        static object To(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
