/*
 * Lets the user choose an app language, showing one HTML page to the primary parent and another to
 * everyone else. The chosen language is stored through the web service. A DownloadPage is then
 * shown modally, and its callback updates the shell tab language, syncs data and closes this page.
 * An offline attempt sets a flag, so the online status is sent to the page again when the app is
 * next activated.
 */
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Plugin.Firebase.CloudMessaging;
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using AttendMobile.Downloader;

namespace AttendMobile;

public class PickLanguagePage : AttendContentPage
{
    /// <summary>
    /// Once true it is never reset in this class, so every later app activation re-runs GetStatus.
    /// </summary>
    bool updatePageData = false;

    public PickLanguagePage() : base(false)
    {
    }

    public override Task WebViewReady()
    {
        if (AppState.IsPrimaryParent)
            loadHtml("picklanguage");
        else
            loadHtml("pickLanguageParticipant");

        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async void AppActivated()
    {
        if (updatePageData)
            await GetStatus();
    }
    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetStatus":
                await GetStatus();
                break;

            case "SetLanguage":
                await SetLanguage(data.ToString());
                break;

            case "Cancel":
                await Navigation.PopAsync();
                break;
        }
    }

    /// <summary>
    /// Tells the page the current online state in both cases; only the offline branch marks the
    /// page for a refresh on activation.
    /// </summary>
    private async Task GetStatus()
    {
        if (!AppState.IsOnline)
        {
            updatePageData = true;
            ExecJS("setOnline(false);");
        }
        else
            ExecJS("setOnline(true);");
    }
    private async Task SetLanguage(string lang)
    {
        if (!AppState.IsOnline)
        {
            updatePageData = true;
            ExecJS("setOnline(false);");
            return;
        }
        try
        {
            await App.WebService.SetUserLanguage(lang);
            // UIDownloaded is passed to the download page as its completion callback; the second
            // argument is false.
            await Navigation.PushModalAsync(new DownloadPage(UIDownloaded, false));
        }
        catch (System.Exception ex)
        {
            ExecJS("serverError(" + JsonSerializer.Serialize(ex.Message) + ")");
        }
    }

    private async void UIDownloaded(DownloadRes res)
    {
        // Assumes Shell.Current is an AppShell; the cast throws if it is not.
        var shell = (AppShell)Shell.Current!;
        shell.SetTabLang(AppState.Lang);
        await App.WebService.SyncData(true);
        await Navigation.PopAsync();
    }

}
