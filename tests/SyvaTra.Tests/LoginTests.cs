using SyvaTra.Shared.Pages;

namespace SyvaTra.Tests;

public class LoginTests(ServerFixture server) : AppContext(server), IClassFixture<ServerFixture>
{
    [Theory]
    [InlineData("admin@example.com", "admin123", true)]
    [InlineData("measurer@example.com", "measurer123", false)]
    public async Task Login_with_the_right_password_shows_the_roles_and_the_pages_of_the_role(string email, string password, bool isAdministrator)
    {
        var cut = await LogInAsync(email, password);

        // After a successful login the page navigates to the root.
        cut.WaitForAssertion(() => Assert.EndsWith("/", Navigation.Uri), Wait);
        Assert.True(LoggedInModel.IsLoggedIn);
        Assert.Equal(isAdministrator, LoggedInModel.IsAdministrator);
        cut.WaitForAssertion(() => Assert.Contains(LoggedInModel.CustomerDto!.FullName, cut.Find("main .top-row").TextContent), Wait);
        Assert.Contains("Measuring", cut.Find("main .top-row").TextContent);
        // Only administrators get the OrdersAdmin link, while both roles tested get MeasuringIn.
        Assert.Equal(isAdministrator, cut.FindAll("a[href=OrdersAdmin]").Any());
        Assert.NotEmpty(cut.FindAll("a[href=MeasuringIn]"));
    }

    [Fact]
    public async Task Wrong_password_leaves_the_user_logged_out_with_the_servers_error()
    {
        var cut = await LogInAsync("revisor@example.com", "wrong");

        // The message is the server's error for a rejected password.
        cut.WaitForAssertion(() => Assert.Contains("Hibás e-mail cím vagy jelszó!", cut.Markup), Wait);
        Assert.False(LoggedInModel.IsLoggedIn);
        Assert.Empty(cut.FindAll("a[href=MeasuringIn]"));
    }

    [Fact]
    public async Task Empty_password_shows_the_pages_message_and_sends_nothing()
    {
        var cut = await LogInAsync("revisor@example.com", "");

        cut.WaitForAssertion(() => Assert.Contains("adja meg a jelszavát!", cut.Markup), Wait);
        // No response is stored, which shows the page stopped before calling the server.
        Assert.Null(LoggedInModel.LoginModelResponse);
        Assert.False(LoggedInModel.IsLoggedIn);
    }

    [Fact]
    public async Task Logout_clears_the_user()
    {
        var cut = await LogInAsync("revisor@example.com", "revisor123");
        cut.WaitForAssertion(() => Assert.True(LoggedInModel.IsLoggedIn), Wait);

        await cut.InvokeAsync(() => cut.FindAll("button").First(x => x.TextContent.Contains("Kijelentkezés")).Click());

        cut.WaitForAssertion(() => Assert.False(LoggedInModel.IsLoggedIn), Wait);
        // Logout also empties the roles and returns to the Login route.
        Assert.Empty(LoggedInModel.CustomerRoles);
        Assert.EndsWith("/Login", Navigation.Uri);
    }

    [Fact]
    public void Home_renders_the_form_factor()
    {
        // Rendered without the layout and without a login.
        var cut = Render<Home>();

        Assert.Contains("running on <em>Web</em>", cut.Markup);
    }
}
