namespace WelleMex;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        // The pages navigate with PushAsync/PopAsync, so the start page sits in a NavigationPage.
        return new Window(new NavigationPage(new MainPage()));
    }
}
