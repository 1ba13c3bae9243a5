/*
 * Code-behind for the main window that links view-model requests to the UI: it supplies a
 * single-file picker, scrolls the chat to the end only when the user was already near the bottom,
 * and forwards session-delete button clicks to the view model's command. A scroll-changed handler
 * keeps the _isUserAtBottom flag current, and the scroll request reads that flag on the UI thread.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Platform.Storage;
using AI.ViewModels;
using AI.Models;
using System;

namespace AI.Views;

public partial class MainWindow : Window
{
    private const double ScrollThreshold = 50;
    /// <summary>
    /// Starts true so a scroll request that arrives before any scroll event still reaches the end.
    /// </summary>
    private bool _isUserAtBottom = true;

    public MainWindow()
    {
        InitializeComponent();

        DataContextChanged += MainWindow_DataContextChanged;
    }

    private void MainWindow_DataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is MainWindowViewModel viewModel)
        {
            viewModel.RequestScrollToBottom += ViewModel_RequestScrollToBottom;
            // The view model awaits this delegate and gets the picker's result list, which holds
            // at most one file because multiple selection is off.
            viewModel.RequestFileSelection += async () =>
            {
                var result = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                {
                    Title = "选择文件",
                    AllowMultiple = false,
                    FileTypeFilter = new[] { FilePickerFileTypes.All }
                });
                return result;
            };
        }

        if (ChatMessagesScrollViewer != null)
        {
            ChatMessagesScrollViewer.ScrollChanged += ChatMessagesScrollViewer_ScrollChanged;
        }
    }

    private void ChatMessagesScrollViewer_ScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        if (sender is ScrollViewer scrollViewer)
        {
            var currentVerticalOffset = scrollViewer.Offset.Y;
            var maxScrollableOffset = scrollViewer.Extent.Height;
            var viewportHeight = scrollViewer.Viewport.Height;

            // Content no taller than the viewport cannot scroll, so it always counts as being at
            // the bottom.
            if (maxScrollableOffset <= viewportHeight)
            {
                _isUserAtBottom = true;
                return;
            }

            // Example: extent 1000, viewport 400 and offset 560 give 40, which is within the 50
            // threshold, so the user still counts as at the bottom.
            var distanceFromBottom = maxScrollableOffset - (currentVerticalOffset + viewportHeight);

            if (distanceFromBottom <= ScrollThreshold)
            {
                _isUserAtBottom = true;
            }
            else
            {
                _isUserAtBottom = false;
            }
        }
    }

    private void ViewModel_RequestScrollToBottom()
    {
        // Posted to the UI thread so the flag check and the scroll run there, whatever thread
        // raised the request.
        Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (_isUserAtBottom)
            {
                ChatMessagesScrollViewer.ScrollToEnd();
            }
        });
    }

    private void OnDeleteSessionClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The button's Tag carries the session id, and a click from a button without a string Tag
        // does nothing.
        if (sender is Button button && button.Tag is string sessionId)
        {
            if (DataContext is MainWindowViewModel viewModel)
            {
                viewModel.DeleteSessionCommand.Execute(sessionId);
            }
        }
    }
}
