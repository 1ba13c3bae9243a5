/*
 * Turns a form request into a chat message on the UI thread. Ids with a registered handler get a
 * dedicated card; any other id is looked up in the form registry and shown as a generic form. In
 * both paths the target session is read from the async context at request time and handed to the
 * view model, and the work is posted to the Avalonia dispatcher rather than run inline.
 */
using System;
using System.Collections.Generic;
using Avalonia.Threading;
using AI.Interface;
using AI.Models;
using AI.ViewModels;

namespace AI.Service;

public class FormRequestNotifier : IFormRequestNotifier
{
    private readonly MainWindowViewModel _mainViewModel;
    private readonly IFormRegistry _registry;
    private readonly Dictionary<string, Action<ChatSession?>> _handlers;

    public const string FormIdLoadXyz = "gridding-load-xyz";
    public const string FormIdGriddingParams = "gridding-parameters";
    public const string FormIdWellPointImport = "data-import";

    public FormRequestNotifier(MainWindowViewModel mainViewModel, IFormRegistry registry)
    {
        _mainViewModel = mainViewModel ?? throw new ArgumentNullException(nameof(mainViewModel));
        _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        _handlers = new Dictionary<string, Action<ChatSession?>>(StringComparer.OrdinalIgnoreCase)
        {
            [FormIdLoadXyz] = ShowXyzLoadCard,
            [FormIdGriddingParams] = ShowGriddingParamCard,
            [FormIdWellPointImport] = ShowWellPointLoadCard,
        };
    }

    public void RequestForm(string formId)
    {
        if (string.IsNullOrWhiteSpace(formId)) return;

        // The session is read here, on the caller's flow, and captured in the posted lambda, so
        // the UI work targets the session that made the request.
        var targetSession = CurrentSessionContext.Current;

        // Handlers are checked first, so an id present in both places, such as gridding-load-xyz,
        // takes the card path and never reaches the registry.
        if (_handlers.TryGetValue(formId, out var handler))
        {
            handler(targetSession);
            return;
        }

        var definition = _registry.GetForm(formId);
        // An id known to neither the handlers nor the registry is silently ignored.
        if (definition == null) return;

        Dispatcher.UIThread.Post(() => _mainViewModel.AddFormMessage(definition, targetSession));
    }

    private void ShowXyzLoadCard(ChatSession? session)
    {
        Dispatcher.UIThread.Post(() => _mainViewModel.AddXyzLoadCardMessage(session));
    }

    private void ShowGriddingParamCard(ChatSession? session)
    {
        Dispatcher.UIThread.Post(() => _mainViewModel.AddGriddingParamCardMessage(session));
    }

    private void ShowWellPointLoadCard(ChatSession? session)
    {
        Dispatcher.UIThread.Post(() => _mainViewModel.AddWellPointLoadCardMessage(session));
    }
}
