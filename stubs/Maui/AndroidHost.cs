// Stands in for MAUI's Android-only host types: the application and activity classes that start
// the app, and the Android lifecycle hooks (AddAndroid / OnCreate).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;

namespace Microsoft.Maui
{
    /// <summary>The Android application object: builds the app once and makes it current.</summary>
    public abstract class MauiApplication : global::Android.App.Application, IPlatformApplication
    {
        readonly object gate = new();
        MauiApp mauiApp;

        protected MauiApplication() { }

        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        public override void OnCreate()
        {
            lock (gate)
            {
                if (mauiApp != null) return;
                mauiApp = CreateMauiApp() ?? throw new InvalidOperationException("CreateMauiApp returned null");
                Services = mauiApp.Services;
                IPlatformApplication.Current = this;
                Application = Services.GetRequiredService<IApplication>();
            }
            base.OnCreate();
        }
    }

    /// <summary>
    /// The activity that hosts the app: on create it fires the registered Android OnCreate events
    /// and then has the app create its window.
    /// </summary>
    public class MauiAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>The context the window was created with (null until OnCreate ran).</summary>
        public IMauiContext MauiContext { get; private set; }

        /// <summary>The window the app created for this activity.</summary>
        public IWindow AppWindow { get; private set; }

        protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var platformApp = IPlatformApplication.Current
                ?? throw new InvalidOperationException("The MAUI application has not been created (MauiApplication.OnCreate)");
            var services = platformApp.Services;

            var lifecycle = services.GetService<ILifecycleEventService>();
            if (lifecycle != null)
            {
                foreach (var onCreate in lifecycle.GetEventDelegates<AndroidLifecycle.OnCreate>(nameof(AndroidLifecycle.OnCreate)))
                    onCreate(this, savedInstanceState);
            }

            MauiContext = new MauiContext(services);
            AppWindow = platformApp.Application.CreateWindow(new ActivationState(MauiContext));
        }
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    public static class AndroidLifecycle
    {
        public delegate void OnCreate(global::Android.App.Activity activity, global::Android.OS.Bundle savedInstanceState);
    }

    public interface IAndroidLifecycleBuilder : ILifecycleBuilder { }

    public static class AndroidLifecycleExtensions
    {
        public static ILifecycleBuilder AddAndroid(this ILifecycleBuilder builder, Action<IAndroidLifecycleBuilder> configureDelegate)
        {
            ArgumentNullException.ThrowIfNull(builder);
            configureDelegate?.Invoke(new AndroidLifecycleBuilder(builder));
            return builder;
        }

        public static IAndroidLifecycleBuilder OnCreate(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnCreate del)
        {
            lifecycle.AddEvent(nameof(AndroidLifecycle.OnCreate), del);
            return lifecycle;
        }

        sealed class AndroidLifecycleBuilder : IAndroidLifecycleBuilder
        {
            readonly ILifecycleBuilder inner;

            public AndroidLifecycleBuilder(ILifecycleBuilder inner) { this.inner = inner; }

            public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate =>
                inner.AddEvent(eventName, action);
        }
    }
}
