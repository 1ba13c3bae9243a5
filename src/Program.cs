using Avalonia;
using System;

namespace AI;

internal sealed class Program
{
    // Avalonia types are not ready before AppMain is called, so nothing touching them may run
    // before this line.
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
