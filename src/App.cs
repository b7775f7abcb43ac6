/*
 * Each window the platform asks for is a new Window holding the one injected MainPage.
 */
namespace GorevTakipSistemi.Mobile;

public class App : Application
{
    private readonly MainPage _mainPage;

    public App(MainPage mainPage)
    {
        _mainPage = mainPage;
    }

    protected override Window CreateWindow(IActivationState? activationState) => new(_mainPage);
}
