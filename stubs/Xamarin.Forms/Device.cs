// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Device, DependencyService, DesignMode and Command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
	// Set by the platform (the phone's main thread); when absent work runs inline and timers use a thread timer.
	public interface IPlatformServices
	{
		void BeginInvokeOnMainThread(Action action);
		void StartTimer(TimeSpan interval, Func<bool> callback);
	}
}

namespace Xamarin.Forms
{
	public static class Device
	{
		public const string iOS = "iOS";
		public const string Android = "Android";

		static readonly HashSet<Timer> timers = new HashSet<Timer>();

		public static IPlatformServices PlatformServices { get; set; }

		/// <summary>
		/// Fixed to Android; Forms reports the platform the app actually runs on.
		/// </summary>
		public static string RuntimePlatform => Android;

		public static void BeginInvokeOnMainThread(Action action)
		{
			// Without platform services the action runs inline on the calling thread; Forms needs
			// Forms.Init to have run first.
			if (PlatformServices != null)
				PlatformServices.BeginInvokeOnMainThread(action);
			else
				action();
		}

		public static void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			if (PlatformServices != null) {
				PlatformServices.StartTimer(interval, callback);
				return;
			}
			// This fallback runs the callback on a thread-pool thread; Forms runs timer callbacks
			// on the main thread.
			Timer timer = null;
			timer = new Timer(_ => {
				if (callback())
					timer.Change(interval, Timeout.InfiniteTimeSpan);
				else {
					lock (timers)
						timers.Remove(timer);
					timer.Dispose();
				}
			});
			lock (timers)
				timers.Add(timer);
			timer.Change(interval, Timeout.InfiniteTimeSpan);
		}

		// Android sizes in scaled pixels, as Forms reports them for a Label.
		public static double GetNamedSize(NamedSize size, Type targetElementType)
		{
			// The target type is ignored; Forms asks the platform, which can size by element type.
			switch (size) {
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Header: return 96;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				case NamedSize.Caption: return 12;
				default: return 14;
			}
		}

		public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement.GetType());
	}

	public static class DesignMode
	{
		public static bool IsDesignModeEnabled => false;
	}

	public enum DependencyFetchTarget { GlobalInstance, NewInstance }

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class DependencyAttribute : Attribute
	{
		public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
		public Type Implementor { get; }
	}

	public static class DependencyService
	{
		static readonly object gate = new object();
		static readonly List<Type> types = new List<Type>();
		static readonly Dictionary<Type, Type> mapped = new Dictionary<Type, Type>();
		static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
		static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

		public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
		{
			lock (gate) {
				if (fetchTarget == DependencyFetchTarget.GlobalInstance && instances.TryGetValue(typeof(T), out var cached))
					return (T)cached;
				ScanAssemblies();
				if (!mapped.TryGetValue(typeof(T), out var impl))
					impl = types.LastOrDefault(t => typeof(T).IsAssignableFrom(t));
				if (impl == null)
					return null;
				var instance = (T)Activator.CreateInstance(impl, true);
				if (fetchTarget == DependencyFetchTarget.GlobalInstance)
					instances[typeof(T)] = instance;
				return instance;
			}
		}

		public static void Register<T>() where T : class => Register<T, T>();

		public static void Register<T, TImpl>() where T : class where TImpl : class, T
		{
			lock (gate) {
				mapped[typeof(T)] = typeof(TImpl);
				instances.Remove(typeof(T));
			}
		}

		static void ScanAssemblies()
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				if (!scanned.Add(assembly) || assembly.IsDynamic)
					continue;
				foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
					types.Add(attribute.Implementor);
			}
		}
	}

	public class Command : ICommand
	{
		readonly Action<object> execute;
		readonly Func<object, bool> canExecute;

		public Command(Action<object> execute) : this(execute, null) { }
		public Command(Action execute) : this(o => execute(), null) { }
		public Command(Action execute, Func<bool> canExecute) : this(o => execute(), canExecute == null ? null : o => canExecute()) { }

		public Command(Action<object> execute, Func<object, bool> canExecute)
		{
			this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
			// A null canExecute means always executable here; Forms throws ArgumentNullException
			// for it.
			this.canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);
		public void Execute(object parameter) => execute(parameter);
		public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}

	public sealed class Command<T> : Command
	{
		public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
		public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }

		static T Cast(object o) => o == null ? default : (T)ValueConversion.Convert(o, typeof(T));
	}
}
