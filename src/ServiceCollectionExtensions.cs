/*
 * Registers the application's services in the dependency container, each as a singleton, so every
 * consumer shares one chat backend, session manager, notifier, form registry and main window view
 * model.
 */
using AI.Interface;
using AI.Service;
using AI.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace AI;

public static class ServiceCollectionExtensions
{
    public static void AddCommonServices(this IServiceCollection collection)
    {
        collection.AddSingleton<ChatSessionManager>();
        collection.AddSingleton<IChatBackend, KernelService>();
        collection.AddSingleton<IMessageNotifier, MessageNotifier>();
        collection.AddSingleton<IFormRegistry, FormRegistry>();
        collection.AddSingleton<IFormRequestNotifier, FormRequestNotifier>();
        // Passed as a ready instance, so it is created here at registration.
        collection.AddSingleton(new SessionStorage());

        // singletons instance
        collection.AddSingleton<MainWindowViewModel>();
    }
}
