/*
 * Sends mail to a netDumbster SMTP server on a random loopback port and waits until the message
 * reaches it. InitializeAsync, which runs before each test, points the site's mail settings at
 * that server and turns on production sending in the live configuration. DisposeAsync turns
 * production sending and notifications off again and stops the server. ReceivedAsync polls the
 * server's received mail for the address that each test expects.
 */
using System.Net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using netDumbster.smtp;

namespace Attain.Api.Tests;

/// <summary>
/// Mail that reaches an SMTP server (J04 the password reset mail, J68 the weekly digest). The server is netDumbster's,
/// on 127.0.0.1; for each test the site's e-mail settings (ref*sa-email-*) point at it and Attain:SendMailProductionMode
/// is "true", and both are switched back afterwards.
/// </summary>
[Collection(ProgramCollection.Name)]
public class MailTests : IAsyncLifetime
{
    private readonly AttainApiFactory _factory;
    private SimpleSmtpServer _smtp;

    public MailTests(AttainApiFactory factory) => _factory = factory;

    private IConfiguration Configuration => _factory.Services.GetRequiredService<IHostApplicationBuilder>().Configuration;

    public async Task InitializeAsync()
    {
        // A random port avoids a clash with any other listener, and the port the server took is
        // then written into the server-port setting.
        _smtp = netDumbster.smtp.Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build();
        using var administrator = await _factory.CreateAdministratorClientAsync();
        await SystemSettings.SetAsync(administrator, "ref*sa-email-server-name", "127.0.0.1");
        await SystemSettings.SetAsync(administrator, "ref*sa-email-server-port", _smtp.Configuration.Port.ToString());
        await SystemSettings.SetAsync(administrator, "ref*sa-email-server-ssl", "false");
        await SystemSettings.SetAsync(administrator, "ref*sa-email-server-tls", "false");
        await SystemSettings.SetAsync(administrator, "ref*sa-email-notifications", "true");
        // This is the running program's own configuration, so the key takes effect for the mail
        // sent during the test.
        Configuration["Attain:SendMailProductionMode"] = "true";
    }

    public async Task DisposeAsync()
    {
        Configuration["Attain:SendMailProductionMode"] = "false";
        using var administrator = await _factory.CreateAdministratorClientAsync();
        await SystemSettings.SetAsync(administrator, "ref*sa-email-notifications", "false");
        _smtp.Dispose();
    }

    /// <summary>The mail that reached the server for the address, waited for a few seconds.</summary>
    private async Task<SmtpMessage> ReceivedAsync(string to)
    {
        // Polls 50 times at 100 ms (about five seconds) and takes the first mail that lists the
        // address among its recipients. If none arrives, the test fails naming the address.
        for (var wait = 0; wait < 50; wait++)
        {
            var mail = _smtp.ReceivedEmail.FirstOrDefault(m => m.ToAddresses.Any(a => a.Address == to));
            if (mail != null)
                return mail;
            await Task.Delay(100);
        }
        throw new Xunit.Sdk.XunitException($"No mail reached the SMTP server for {to}.");
    }

    [Fact]
    public async Task A_password_reset_mail_reaches_the_account()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        var login = $"{Guid.NewGuid():N}@reset.example";
        await administrator.CreateIndividualAsync("Rhea", "Reset", login, "Xy7!kLm9#pQr2w");

        using var anonymous = _factory.CreateClient();
        // The reset is requested anonymously by the account's login, which here is an e-mail
        // address, so the mail must arrive at that address.
        var response = await anonymous.PostAsync($"/api/v7/account/reset?email={login}", null);

        Assert.Equal(200, (int)response.StatusCode);
        var mail = await ReceivedAsync(login);
        Assert.Contains("Password Reset", mail.Subject);
        Assert.Contains("SignIn/Reset?guid", mail.MessageParts[0].BodyData);
    }

    [Fact]
    public async Task The_weekly_digest_reaches_the_address_it_is_sent_to()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        var indId = (int)(await administrator.CreateIndividualAsync("Dora", "Digest", $"{Guid.NewGuid():N}@digest.example", "Xy7!kLm9#pQr2w"))["id"];
        // sendTo differs from the individual's own login, so the assertion shows that the digest
        // goes to the address in the query rather than to the individual.
        var sendTo = $"{Guid.NewGuid():N}@digest.example";

        var response = await administrator.PostAsync($"/api/v7/event/email/weekly/{indId}?sendTo={sendTo}", null);

        Assert.Equal(200, (int)response.StatusCode);
        var mail = await ReceivedAsync(sendTo);
        Assert.Equal("Your Shared Performance Summary", mail.Subject);
    }
}
