/*
 * Application root that takes the main page built by the service container and opens each new
 * window on that one page.
 */
namespace VelmeRen;

public partial class App : Application
{
	private readonly MainPage _mainPage;

	public App(MainPage mainPage)
	{
		InitializeComponent();

		_mainPage = mainPage;
	}

	protected override Window CreateWindow(IActivationState activationState)
	{
		return new Window(_mainPage);
	}
}
