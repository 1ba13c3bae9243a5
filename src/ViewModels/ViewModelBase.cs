using CommunityToolkit.Mvvm.ComponentModel;

namespace AI.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
