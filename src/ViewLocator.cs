/*
 * Avalonia data template that builds a view for any ViewModelBase by replacing "ViewModel" with
 * "View" in its full type name, then sets the data as DataContext.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using AI.ViewModels;
using System;

namespace AI;

public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        if (data is null)
            return null;

        var name = data.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            var control = (Control)Activator.CreateInstance(type)!;
            control.DataContext = data;
            return control;
        }
        
        // Unresolvable names show placeholder text instead of throwing.
        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
