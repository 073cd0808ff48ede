// Stand-in of the phone platform: the types that the timer app calls, with one UI thread and the loading
// of markup; last, the phone's own side, through which stubs/Phone and the tests drive the app.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Coding4Fun.Phone.Controls.Toolkit;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public struct Thickness
    {
        /// <summary>
        /// The four values are dropped here, unlike the platform's Thickness, which keeps them as
        /// Left, Top, Right and Bottom.
        /// </summary>
        public Thickness(double left, double top, double right, double bottom)
        {
        }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : EventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) => (OldValue, NewValue) = (oldValue, newValue);
        public T OldValue { get; }
        public T NewValue { get; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher => Dispatcher.UI;
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public event EventHandler<Input.GestureEventArgs> Tap;

        internal void OnTap() => Tap?.Invoke(this, new Input.GestureEventArgs());
    }

    public class FrameworkElement : UIElement
    {
        // The x:Names in this element's markup.
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }

        public object FindName(string name) => Names.TryGetValue(name, out object found) ? found : null;
    }

    public class Application
    {
        public Application() => Current = this;

        public static Application Current { get; internal set; }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        // resourceLocator is "/Assembly;component/Path.xaml", whose root element is the component.
        public static void LoadComponent(object component, Uri resourceLocator) => Fill(component, Read(component.GetType().Assembly, resourceLocator.OriginalString.Split(";component/")[1]), component);

        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static XElement Read(Assembly assembly, string path) => XElement.Load(assembly.GetManifestResourceStream(path.TrimStart('/')));

        // Styling and layout are the renderer's and are passed over.
        static void Fill(object target, XElement element, object component)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name == X + "Name" ? "Name" : attribute.Name.Namespace == XNamespace.None ? attribute.Name.LocalName : "";
                PropertyInfo property = type.GetProperty(name);
                if (name == "Name")
                {
                    ((FrameworkElement)component).Names[attribute.Value] = target;
                }
                if (type.GetEvent(name) is EventInfo handler)
                {
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, attribute.Value));
                }
                else if (property != null && typeof(IConvertible).IsAssignableFrom(property.PropertyType) && !attribute.Value.StartsWith("{"))
                {
                    property.SetValue(target, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, attribute.Value) : Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            foreach (XElement child in element.Elements())
            {
                string[] parts = child.Name.LocalName.Split('.');
                if (parts.Length > 1)
                {
                    // A property element fills that property's list, where the stand-in has one.
                    IList list = type.GetProperty(parts[1])?.GetValue(target) as IList;
                    foreach (XElement item in list == null ? new XElement[0] : child.Elements())
                    {
                        list.Add(Create(item, component));
                    }
                }
                else if (target is Panel panel)
                {
                    panel.Children.Add((UIElement)Create(child, component));
                }
                else
                {
                    ((PhoneApplicationPage)target).Content = (UIElement)Create(child, component);
                }
            }
        }

        // The presentation namespace's elements are controls; clr-namespace: names its own namespace.
        static object Create(XElement element, object component)
        {
            string space = element.Name.NamespaceName;
            string name = (space.StartsWith("clr-namespace:") ? space.Substring(14).Split(';')[0] : "System.Windows.Controls") + "." + element.Name.LocalName;
            object created = Activator.CreateInstance(typeof(Application).Assembly.GetType(name) ?? component.GetType().Assembly.GetType(name, true));
            Fill(created, element, component);
            return created;
        }
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class ApplicationServiceContext
    {
    }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : EventArgs
    {
    }
}

namespace System.Windows.Threading
{
    // The phone's one UI thread: what is given to it runs there, one at a time, in order.
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        Dispatcher() => new Thread(() =>
        {
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                action();
            }
        }) { IsBackground = true }.Start();

        public void BeginInvoke(Action action) => queue.Add(action);
    }

    public class DispatcherTimer
    {
        Timer timer;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start() => timer = new Timer(_ => Dispatcher.UI.BeginInvoke(() => Tick?.Invoke(this, EventArgs.Empty)), null, Interval, Interval);
        public void Stop() => timer?.Dispose();
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; internal set; }
    }

    public class NavigationService
    {
        internal PhoneApplicationFrame Frame;

        public bool Navigate(Uri source) => Frame.Navigate(source);
        public void GoBack() => Frame.GoBack();
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : FrameworkElement
    {
        public UIElement Content { get; set; }
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public NavigationService NavigationService { get; } = new NavigationService();

        internal Uri Source;

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }

    // A journal of pages: going back shows the same page instance again, as the phone does.
    public class PhoneApplicationFrame : FrameworkElement
    {
        readonly Stack<PhoneApplicationPage> journal = new Stack<PhoneApplicationPage>();

        internal PhoneApplicationPage Page => journal.Count > 0 ? journal.Peek() : null;
        public bool CanGoBack => journal.Count > 1;

        // Opens the page whose markup lies at the URI's path.
        public bool Navigate(Uri source)
        {
            // Unlike the phone, where Navigate returns before the new page loads, this builds the
            // page and runs OnNavigatedFrom and OnNavigatedTo before returning, and it always
            // returns true.
            Type app = Application.Current.GetType();
            string page = Application.Read(app.Assembly, source.OriginalString.Split('?')[0]).Attribute(Application.X + "Class").Value;
            Show((PhoneApplicationPage)Activator.CreateInstance(app.Assembly.GetType(page, true)), source);
            return true;
        }

        internal void Show(PhoneApplicationPage page, Uri source)
        {
            page.Source = source;
            page.NavigationService.Frame = this;
            page.NavigationContext.QueryString = source.OriginalString.Split('?').Skip(1).SelectMany(query => query.Split('&'))
                .Select(pair => pair.Split('=')).ToDictionary(pair => Uri.UnescapeDataString(pair[0]), pair => Uri.UnescapeDataString(pair[1]));
            Page?.OnNavigatedFrom(new NavigationEventArgs());
            journal.Push(page);
            page.OnNavigatedTo(new NavigationEventArgs());
        }

        public void GoBack()
        {
            journal.Pop().OnNavigatedFrom(new NavigationEventArgs());
            Page.OnNavigatedTo(new NavigationEventArgs());
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        /// <summary>
        /// The icon URI is ignored here, while the phone's button keeps it as IconUri and draws it.
        /// </summary>
        public ApplicationBarIconButton(Uri iconUri)
        {
        }

        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        // A disabled button can't be pressed.
        internal void Press()
        {
            if (IsEnabled)
            {
                Click?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class PhoneApplicationService : IApplicationService
    {
        public PhoneApplicationService() => Current = this;

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
        }

        void IApplicationService.StopService()
        {
        }
    }

    public class StandardTileData
    {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
    }

    public class ShellTile
    {
        /// <summary>
        /// Starts empty here, whereas on the phone the first entry of ActiveTiles is always the
        /// application's own tile.
        /// </summary>
        internal static readonly List<ShellTile> Tiles = new List<ShellTile>();
        internal StandardTileData Data;

        public static IEnumerable<ShellTile> ActiveTiles => Tiles;
        public Uri NavigationUri { get; private set; }

        /// <summary>
        /// A second tile with the same NavigationUri is simply added here, whereas the phone's
        /// Create throws InvalidOperationException for it.
        /// </summary>
        public static void Create(Uri navigationUri, StandardTileData initialData) => Tiles.Add(new ShellTile { NavigationUri = navigationUri, Data = initialData });
    }
}

namespace Microsoft.Phone.Marketplace
{
    // The store answers trial (unpaid); only a test's own call sets Paid.
    public class LicenseInformation
    {
        internal static bool Paid;

        public bool IsTrial() => !Paid;
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : FrameworkElement
    {
        /// <summary>
        /// All three arguments are ignored and no ad is requested or shown, unlike the real
        /// control.
        /// </summary>
        public AdControl(string applicationId, string adUnitId, bool isAutoRefreshEnabled)
        {
        }
    }
}

namespace Coding4Fun.Phone.Controls.Toolkit
{
    public class TimeSpanPicker : FrameworkElement
    {
        TimeSpan value;

        public event RoutedPropertyChangedEventHandler<TimeSpan> ValueChanged;

        public TimeSpan Value
        {
            get => value;
            set
            {
                TimeSpan oldValue = this.value;
                this.value = value;
                if (oldValue != value)
                {
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<TimeSpan>(oldValue, value));
                }
            }
        }

        static PhoneApplicationFrame Frame => (PhoneApplicationFrame)Application.Current.RootVisual;

        // The picker opens as a page of its own over the page that holds it; a pick closes it.
        public void OpenPicker() => Frame.Show(new PickerPage { Picker = this }, new Uri("/TimeSpanPicker (open)", UriKind.Relative));

        internal class PickerPage : PhoneApplicationPage
        {
            internal TimeSpanPicker Picker;

            internal void Pick(TimeSpan picked)
            {
                Frame.GoBack();
                Picker.Value = picked;
            }
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        internal static int Updates;

        /// <summary>
        /// Only counts the calls, which is what MediaPlayer checks, whereas XNA's Update dispatches
        /// the framework's pending events.
        /// </summary>
        public static void Update() => Interlocked.Increment(ref Updates);
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing }

    public static class MediaPlayer
    {
        internal static MediaState state;

        public static MediaState State => Ready(state);

        public static void Stop() => state = Ready(MediaState.Stopped);

        // As XNA's, it fails until FrameworkDispatcher.Update is called.
        static MediaState Ready(MediaState next) => FrameworkDispatcher.Updates > 0 ? next : throw new InvalidOperationException("FrameworkDispatcher.Update has not been called.");
    }
}

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        /// <summary>
        /// Values live only in memory for the run of the process, whereas the phone's settings are
        /// kept in isolated storage across runs once saved.
        /// </summary>
        public static IsolatedStorageSettings ApplicationSettings { get; } = new IsolatedStorageSettings();

        public bool TryGetValue<T>(string key, out T value)
        {
            bool found = base.TryGetValue(key, out object stored);
            value = found ? (T)stored : default(T);
            return found;
        }
    }
}

namespace StandIn
{
    public static class Phone
    {
        static Type appType;

        static PhoneApplicationFrame Frame => (PhoneApplicationFrame)Application.Current?.RootVisual;
        public static PhoneApplicationPage Page => Frame?.Page;

        // Runs the action on the UI thread and waits for it; what it throws is thrown here.
        public static void Run(Action action)
        {
            TaskCompletionSource done = new TaskCompletionSource();
            Dispatcher.UI.BeginInvoke(() =>
            {
                try
                {
                    action();
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            done.Task.GetAwaiter().GetResult();
        }

        // Starts the app anew at the URI, else at its manifest's start page.
        public static void Launch(Type app, Uri uri = null) => Run(() =>
        {
            Close();
            appType = app;
            foreach (IApplicationService service in ((Application)Activator.CreateInstance(app)).ApplicationLifetimeObjects)
            {
                service.StartService(new ApplicationServiceContext());
            }
            Frame.Navigate(uri ?? new Uri("/" + Application.Read(app.Assembly, "Properties/WMAppManifest.xml").Descendants("DefaultTask").Single().Attribute("NavigationPage").Value, UriKind.Relative));
        });

        public static void Press(string text) => Run(() => Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().First(button => button.Text == text).Press());

        public static void Tap(string name) => Run(() => ((UIElement)Page.FindName(name)).OnTap());

        public static void Pick(TimeSpan length) => Run(() => ((TimeSpanPicker.PickerPage)Page).Pick(length));

        // The Back key; on the first page it closes the app.
        public static void Back() => Run(() =>
        {
            if (Frame?.CanGoBack == true)
            {
                Frame.GoBack();
            }
            else
            {
                Close();
            }
        });

        static void Close()
        {
            foreach (IApplicationService service in Application.Current?.ApplicationLifetimeObjects ?? new object[0])
            {
                service.StopService();
            }
            Application.Current = null;
        }

        // Tiles are counted from 1.
        public static void OpenTile(int number) => Launch(appType, ShellTile.Tiles[number - 1].NavigationUri);

        public static void PlayMusic() => MediaPlayer.state = MediaState.Playing;

        public static string Screen()
        {
            string screen = "";
            Run(() =>
            {
                screen = Page == null ? "the app is closed\n" : Page.Source + "\n";
                if (Page?.Content != null)
                {
                    UIElement[] elements = Elements(Page.Content).ToArray();
                    screen += string.Join(" | ", elements.OfType<TextBlock>().Select(text => text.Text)) + "\n"
                        + string.Join(" ", Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Select(button => button.IsEnabled ? "[" + button.Text + "]" : "(" + button.Text + ")")) + "\n"
                        + (elements.OfType<AdControl>().Any() ? "ad\n" : "");
                }
                screen += "idle detection " + PhoneApplicationService.Current?.ApplicationIdleDetectionMode + ", music " + MediaPlayer.state + "\n";
            });
            return screen + string.Concat(ShellTile.Tiles.Select((tile, index) => "tile " + (index + 1) + ": \"" + tile.Data.Title + "\" " + tile.Data.BackgroundImage + " " + tile.NavigationUri + "\n")) + "\n";
        }

        static IEnumerable<UIElement> Elements(UIElement element) => new[] { element }.Concat((element as Panel)?.Children.SelectMany(Elements) ?? new UIElement[0]);
    }
}
