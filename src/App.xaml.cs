namespace Passcrate
{
    public partial class App
    {
    }
}
