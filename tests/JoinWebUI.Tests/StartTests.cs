using Bunit;
using Xunit;

namespace JoinWebUI.Tests;

/// <summary>Jobs 1-5: the start, sign-in, registration, sign-out, a disabled user.</summary>
public class StartTests : JoinTestContext
{
    [Fact]
    public void Home_signed_out_shows_the_login_button()
    {
        var app = Render<App>();
        app.WaitForAssertion(() => Assert.Contains("Clicca qui per accedere", app.Markup), TimeSpan.FromSeconds(10));
    }
}
