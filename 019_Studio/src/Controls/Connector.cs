/*
 * Keeps a connector control centred on its view model's CenterPosOnCanvas. After bound updates,
 * property syncs or a size change of the control, it computes the top-left corner and passes it to
 * RepositionBehavior.SetPosition. The SizeChanged handler exists only between activation and
 * deactivation.
 */
using Avalonia.Controls;
using UI.Flowchart.Models;
using UI.Flowchart.ViewModels.Connectors;

namespace Studio.Controls
{
    public abstract class Connector<T> : FlowchartItem<T> where T : ConnectorViewModel
    {
        protected Connector()
        {
        }

        private protected override void OnActivate(System.Reactive.Disposables.CompositeDisposable d)
        {
            base.OnActivate(d);
            
            SizeChanged += HandleSizeChanged;
        }

        private protected override void OnDeactivate()
        {
            base.OnDeactivate();
            
            SizeChanged -= HandleSizeChanged;
        }

        private protected override void UpdateBounds(T viewModel, BoundsChangedEventArgs e)
        {
            base.UpdateBounds(viewModel, e);
            UpdateControlPositionFromViewModel(viewModel);
        }

        private protected override void SyncPropertiesWithViewModel(T viewModel)
        {
            base.SyncPropertiesWithViewModel(viewModel);
            UpdateControlPositionFromViewModel(viewModel);
        }

        private void HandleSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            // A size change moves the top-left corner even when the centre stays put, so the
            // position is recomputed.
            UpdateControlPositionFromViewModel(ViewModel);
        }

        private void UpdateControlPositionFromViewModel(T viewModel)
        {
            // Half the control's size is subtracted from the centre. For example, centre (100, 50)
            // with a 20×10 control gives left 90 and top 45.
            var left = viewModel.CenterPosOnCanvas.X - Bounds.Width / 2;
            var top = viewModel.CenterPosOnCanvas.Y - Bounds.Height / 2;

            // Nothing is positioned when the subclass supplies no RepositionBehavior.
            RepositionBehavior?.SetPosition(left, top);
        }
    }
}
