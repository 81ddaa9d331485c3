/*
 * Page takes its view model through the constructor and binds its XAML to it.
 */
using VelmeRen.ViewModels;

namespace VelmeRen;

public partial class MainPage : ContentPage
{
	public MainPage(MainViewModel viewModel)
	{
		InitializeComponent();

		BindingContext = viewModel;
	}
}
