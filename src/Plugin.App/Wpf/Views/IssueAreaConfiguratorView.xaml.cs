/*
 * Hosts the issue-area configuration screen and ties its controls to an
 * IssueAreaConfiguratorViewModel through ReactiveUI. While the view is active, its bindings mirror
 * the view model into DataContext and fill the automatic and manual IP lists. They keep the text
 * box and check boxes in sync both ways and attach the buttons to their commands. Two command
 * executing flags drive visibility: one for a waiting overlay, one for the whole control. When the
 * control loads, the view model's load command runs.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using UserControl = System.Windows.Controls.UserControl;

namespace Plugin.App.Wpf.Views
{
  // ReSharper disable once UnusedMember.Global
  // ReSharper disable once RedundantExtendsListEntry
  public partial class IssueAreaConfiguratorView : UserControl, IViewFor<IssueAreaConfiguratorViewModel>
  {
    /// <summary>
    /// Backing store for ViewModel, so the view model can be set from XAML or a binding as well as
    /// from code.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
      nameof(ViewModel),
      typeof(IssueAreaConfiguratorViewModel),
      typeof(IssueAreaConfiguratorView));

    public IssueAreaConfiguratorView()
    {
      InitializeComponent();

      // Everything registered here is added to the activation's disposable, so each binding is
      // torn down when the view deactivates and built again on the next activation.
      this.WhenActivated(
        disposable =>
        {
          // Copies each new view model into DataContext so that plain XAML bindings see the same
          // object as the ReactiveUI bindings.
          this
            .WhenAnyValue(v => v.ViewModel)
            .BindTo(this, v => v.DataContext)
            .DisposeWith(disposable);
          this
            .OneWayBind(
              ViewModel,
              vm => vm.AutoIpCollection,
              v => v.AutoIpList.ItemsSource)
            .DisposeWith(disposable);
          this
            .OneWayBind(
              ViewModel,
              vm => vm.ManualIpCollection,
              v => v.ManualIpList.ItemsSource)
            .DisposeWith(disposable);

          // Two-way bindings: typing into ManualIpInput or ticking a box writes to the view model,
          // and changes in the view model update the control.
          this
            .Bind(
              ViewModel,
              vm => vm.ManualIp,
              v => v.ManualIpInput.Text)
            .DisposeWith(disposable);
          this
            .Bind(
              ViewModel,
              vm => vm.IsAutoIpsEnabled,
              v => v.IsAutoIpsEnabled.IsChecked)
            .DisposeWith(disposable);
          this
            .Bind(
              ViewModel,
              vm => vm.IsDeliveryEnabled,
              v => v.IsDeliveryEnabled.IsChecked)
            .DisposeWith(disposable);
          this
            .Bind(
              ViewModel,
              vm => vm.IsHallEnabled,
              v => v.IsHallEnabled.IsChecked)
            .DisposeWith(disposable);
          // WaitingBorder follows FindAvailableIpsCommand.IsExecuting through
          // TrueToVisibleConverter; WhenAnyObservable switches to the new command's stream if
          // ViewModel is replaced.
          this
            .WhenAnyObservable(x => x.ViewModel.FindAvailableIpsCommand.IsExecuting)
            .BindTo<bool, IssueAreaConfiguratorView, Visibility>(this, x => x.WaitingBorder.Visibility,
              converter: new TrueToVisibleConverter())
            .DisposeWith(disposable);
          this
            .BindCommand(ViewModel, vm => vm.SaveConfigCommand, v => v.ContinueButton)
            .DisposeWith(disposable);
          // The control's own Visibility follows SaveConfigCommand.IsExecuting through
          // TrueToHiddenConverter, so the whole form is switched while a save runs, not just one
          // part.
          this
            .WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
            .BindTo<bool, IssueAreaConfiguratorView, Visibility>(this, x => x.Visibility,
              converter: new TrueToHiddenConverter())
            .DisposeWith(disposable);
          this
            .BindCommand(ViewModel, vm => vm.AddManualIpCommand, v => v.AddIpButton)
            .DisposeWith(disposable);
          this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton)
            .DisposeWith(disposable);

          this
            .OneWayBind(ViewModel, vm => vm.ViewManager, v => v.ManualIpInput.ViewManager)
            .DisposeWith(disposable);
        });
      // Applying the theme is optional: with no ResourceService in the locator the constructor
      // returns here, and the activation bindings above are already registered.
      var resourceService = Splat.Locator.Current?.GetService<ResourceService>();
      if (resourceService == null)
        return;
      resourceService.SetTheme(Resources);
    }

    public IssueAreaConfiguratorViewModel ViewModel
    {
      get => (IssueAreaConfiguratorViewModel) GetValue(ViewModelProperty);
      set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
      get => ViewModel;
      // A value that isn't an IssueAreaConfiguratorViewModel throws InvalidCastException; null
      // passes through.
      set => ViewModel = (IssueAreaConfiguratorViewModel) value;
    }

    #region Event Handlers

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Fire-and-forget: the returned task is not awaited and can't be cancelled. ViewModel must
      // already be set when Loaded fires.
      ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
    }
    #endregion
  }
}
