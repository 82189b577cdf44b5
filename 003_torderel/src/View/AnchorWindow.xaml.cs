/*
 * Shows the anchor dialog for the given view model and closes it when the view model raises
 * OnRequestClose.
 */
using System.Windows;
using torderel.ViewModel;

namespace torderel.View
{
    public partial class AnchorWindow : Window
    {
        public AnchorWindow(AnchorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.OnRequestClose += (sender, e) => Close();
        }
    }
}
