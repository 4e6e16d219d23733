using IxvoLio.Abp.Account.Emailing;

namespace IxvoLio.Abp.Account.Tests;

/// <summary>
/// IAccountEmailer's own operation, and the e-mail that its template and the layout make.
/// </summary>
public class AccountEmailerTests : AccountTestBase
{
    [Fact]
    public async Task SendEmailConfirmedCode_mails_the_rendered_template_inside_the_layout()
    {
        await StartAsync();

        await Get<IAccountEmailer>().SendEmailConfirmedCodeAsync("bob", "bob@example.com", "123456");

        var email = Sent.Emails.Single();
        Assert.Equal("bob@example.com", email.To);
        Assert.Matches(@"(?s)^<!DOCTYPE html>.*<body>\s*Hello bob, .* 123456\.\s*</body>", email.Body);
    }
}
