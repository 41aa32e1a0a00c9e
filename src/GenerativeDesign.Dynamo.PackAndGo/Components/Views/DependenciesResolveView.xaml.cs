/*
 * Code-behind of the dependency resolve dialog: the window binds to the view model passed in and
 * sets DialogResult to true when the accept button is clicked.
 */
using GenerativeDesign.Dynamo.PackAndGo.ViewModels;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace GenerativeDesign.Dynamo.PackAndGo.Views
{
    /// <summary>
    /// Interaction logic for DependenciesResolveView.xaml
    /// </summary>
    public partial class DependenciesResolveView : Window
    {
        public DependenciesResolveView(DependenciesResolveViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        }

        private void AcceptButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, which then returns true.
            this.DialogResult = true;
        }
    }
}
