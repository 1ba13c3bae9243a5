using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using System;
using AI.Converters;
using Microsoft.Extensions.DependencyInjection;
using AI.Services.Contracts;
using View.ViewModel;

namespace AI
{
    public partial class App : Application
    {
        public IServiceProvider ServiceProvider { get; private set; }

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// RemoveAt(0) below throws if no data validator is registered, so at least one must exist
        /// at this point.
        /// </summary>
        public override void OnFrameworkInitializationCompleted()
        {
            // Remove the first registered data validation plugin
            BindingPlugins.DataValidators.RemoveAt(0);

            // Configure dependency injection container
            var services = new ServiceCollection();
            services.AddCommonServices();



            // ServiceProvider stays null until this line, so nothing may read it before this
            // method runs.
            ServiceProvider = services.BuildServiceProvider();

            base.OnFrameworkInitializationCompleted();
        }
    }
}
