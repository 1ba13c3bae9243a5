/*
 * Builds the dependency injection container at startup, resolves the main window's view model from
 * it, initializes the chat backend with a controller, and shows the window when the app runs under
 * a classic desktop lifetime.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using System;
using AI.AgentIntegration;
using AI.Interface;
using AI.ViewModels;
using AI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace AI
{
    public partial class App : Application
    {
        public IServiceProvider ServiceProvider { get; private set; }

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Configure dependency injection container
            var services = new ServiceCollection();
            services.AddCommonServices();



            // The provider must exist before the two resolutions below, and GetRequiredService
            // throws if a service was not registered by AddCommonServices.
            ServiceProvider = services.BuildServiceProvider();

            var viewModel = ServiceProvider.GetRequiredService<MainWindowViewModel>();
            // The host application hands in its controller through the holder; without one the
            // model's tools answer that no controller is connected.
            ServiceProvider.GetRequiredService<IChatBackend>().Initialize(AppControllerHolder.Instance ?? new NoOpAppController());

            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Under any other lifetime no window is created here, but the view model and
                // backend are still set up.
                desktop.MainWindow = new MainWindow { DataContext = viewModel };
            }

            base.OnFrameworkInitializationCompleted();
        }
    }
}
