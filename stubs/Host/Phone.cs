// Stands in for the phone platform (an Android phone): no Xamarin.Forms platform runs here, so
// this gives Xamarin.Forms its platform services and one main thread, and shows the page as
// text, with a number before each view that can be touched.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CardCounters.Host
{
	public class Phone : SynchronizationContext, IPlatformServices, ISystemResourcesProvider
	{
		public static Phone Current;
		public Application App;
		public Page ShownPage;

		BlockingCollection<Action> mainQueue = new BlockingCollection<Action>();
		Thread mainThread;

		/// <summary>
		/// What a platform project does before it creates the App.
		/// </summary>
		public static Phone Install()
		{
			if (Current == null)
			{
				Current = new Phone();
				Device.PlatformServices = Current;
				DependencyService.RegisterSingleton<ISystemResourcesProvider>(Current);
				Device.SetIdiom(TargetIdiom.Phone);
			}
			return Current;
		}

		public void Start(Application app)
		{
			App = app;
			ShowTopPage();
		}

		/// <summary>
		/// Runs the main thread's queue, one action at a time, for that long.
		/// </summary>
		public void RunFor(int milliseconds)
		{
			mainThread = Thread.CurrentThread;
			SetSynchronizationContext(this);
			DateTime stopAt = DateTime.Now.AddMilliseconds(milliseconds);
			do
			{
				ShowTopPage();
				int waitMs = Math.Max(0, (int)(stopAt - DateTime.Now).TotalMilliseconds);
				if (mainQueue.TryTake(out Action action, waitMs))
				{
					action();
				}
			}
			while (DateTime.Now < stopAt);
			ShowTopPage();
		}

		/// <summary>
		/// The shown page is the top of the modal stack, else the App's MainPage. It gets the
		/// phone's size and Appearing; the page it replaces gets Disappearing.
		/// </summary>
		void ShowTopPage()
		{
			Page topPage = App?.MainPage.Navigation.ModalStack.LastOrDefault() ?? App?.MainPage;
			if (topPage == ShownPage)
			{
				return;
			}
			ShownPage?.SendDisappearing();
			ShownPage = topPage;
			topPage.Layout(new Rectangle(0, 0, 360, 640));
			topPage.SendAppearing();
		}

		//************ The screen ********************/

		/// <summary>
		/// The touchable views of the shown page in tree order, visible or not: buttons and
		/// views with a tap gesture.
		/// </summary>
		public List<View> Touchables()
		{
			return Descendants(ShownPage).OfType<View>().Where(view => view is Button || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()).ToList();
		}

		IEnumerable<Element> Descendants(Element element)
		{
			yield return element;
			foreach (Element child in ((IElementController)element).LogicalChildren)
			{
				foreach (Element descendant in Descendants(child))
				{
					yield return descendant;
				}
			}
		}

		/// <summary>
		/// A view can be touched when it and all its parents are visible and none of them is
		/// covered by a later visible view in the same cell of a Grid.
		/// </summary>
		public bool CanTouch(View view)
		{
			for (Element element = view; element is View; element = element.Parent)
			{
				View shownView = (View)element;
				if (!shownView.IsVisible)
				{
					return false;
				}
				if (shownView.Parent is Grid grid && grid.Children.Skip(grid.Children.IndexOf(shownView) + 1).Any(later => later.IsVisible && Grid.GetRow(later) == Grid.GetRow(shownView) && Grid.GetColumn(later) == Grid.GetColumn(shownView)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Touches the view with that number, as a finger would; false when it can't be touched.
		/// </summary>
		public bool Touch(int number)
		{
			List<View> touchables = Touchables();
			if (number < 1 || number > touchables.Count || !CanTouch(touchables[number - 1]))
			{
				return false;
			}
			View view = touchables[number - 1];
			if (view is Button button)
			{
				button.SendClicked();
			}
			foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
			{
				tap.SendTapped(view);
			}
			return true;
		}

		/// <summary>
		/// The shown page's visible views as text: a label's or button's text, and a Grid of such
		/// views one line a row.
		/// </summary>
		public string Screen()
		{
			List<string> lines = new List<string>();
			ScreenLines(ShownPage, Touchables(), lines);
			return string.Join(Environment.NewLine, lines);
		}

		void ScreenLines(Element element, List<View> touchables, List<string> lines)
		{
			if (element is VisualElement visual && !visual.IsVisible)
			{
				return;
			}
			if (element is Grid grid && !grid.Children.Any(child => child is Layout))
			{
				foreach (IGrouping<int, View> row in grid.Children.Where(child => child.IsVisible).GroupBy(Grid.GetRow).OrderBy(row => row.Key))
				{
					string rowText = string.Join("  ", row.OrderBy(Grid.GetColumn).Select(child => ViewText(child, touchables)).Where(text => text != ""));
					if (rowText != "")
					{
						lines.Add(rowText);
					}
				}
				return;
			}
			string viewText = ViewText(element, touchables);
			if (viewText != "")
			{
				lines.Add(viewText);
			}
			foreach (Element child in ((IElementController)element).LogicalChildren)
			{
				ScreenLines(child, touchables, lines);
			}
		}

		string ViewText(Element element, List<View> touchables)
		{
			string text = TextOf(element);
			int number = touchables.IndexOf(element as View) + 1;
			if (number > 0 && CanTouch((View)element))
			{
				text = "[" + number + "] " + text;
			}
			return text;
		}

		static string TextOf(Element element)
		{
			return (element as Label)?.Text ?? (element as Button)?.Text ?? "";
		}

		//************ Platform services ********************/

		public override void Post(SendOrPostCallback callback, object state)
		{
			BeginInvokeOnMainThread(() => callback(state));
		}

		public void BeginInvokeOnMainThread(Action action)
		{
			mainQueue.Add(action);
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(state => BeginInvokeOnMainThread(() =>
			{
				if (callback())
				{
					timer.Change(interval, Timeout.InfiniteTimeSpan);
				}
				else
				{
					timer.Dispose();
				}
			}), null, interval, Timeout.InfiniteTimeSpan);
		}

		public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public Assembly[] GetAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies();
		}

		public IResourceDictionary GetSystemResources()
		{
			return new ResourceDictionary();
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			return size == NamedSize.Large ? 22 : size == NamedSize.Medium ? 17 : size == NamedSize.Small ? 12 : 14;
		}

		/// <summary>
		/// A rough size of a view's text, as the platform's renderer would measure it.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			string text = TextOf(view);
			double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? 14;
			return new SizeRequest(new Size(Math.Min(widthConstraint, text.Length * fontSize * 0.6), fontSize * 1.2));
		}

		public Color GetNamedColor(string name)
		{
			return Color.Default;
		}

		public Ticker CreateTicker()
		{
			throw new NotSupportedException("The stand-in phone has no animations.");
		}

		public string GetHash(string input)
		{
			throw new NotSupportedException();
		}

		public string GetMD5Hash(string input)
		{
			throw new NotSupportedException();
		}

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			throw new NotSupportedException("The stand-in phone has no network.");
		}

		public IIsolatedStorageFile GetUserStoreForApplication()
		{
			throw new NotSupportedException();
		}

		public void OpenUriAction(Uri uri)
		{
			throw new NotSupportedException();
		}

		public void QuitApplication()
		{
			throw new NotSupportedException();
		}
	}
}
