using Web.Core;

namespace Activities.Web.Core.CoreBrowsers;

/// <summary>
/// Основная точка входа в процесс создания браузеров, конструктор
/// </summary>
public sealed class CoreBrowserBuilder : ICoreBrowserBuilder
{
    #region Constants
    private const string IncognitoArg = "--incognito";

    private const string IncognitoArgFirefox = "-private-window";
    #endregion


    #region Fields
    private readonly CoreBrowserBuilderOptions _options = new();
    #endregion


    #region Instance
    /// <summary>
    /// Returns a new builder on every access, so settings never carry over between builds.
    /// </summary>
    public static CoreBrowserBuilder Instance => new();
    #endregion


    #region Public Methods

    /// <summary>
    /// Устанивливает CancellationToken
    /// </summary>
    public ICoreBrowserBuilder SetCancellationToken(CancellationToken cancellationToken)
    {
        _options.CancellationToken = cancellationToken;
        return this;
    }

    /// <summary>
    /// Устанавливает аргументы запуска браузера
    /// </summary>
    public ICoreBrowserBuilder SetLaunchArguments(string? launchArguments)
    {
        _options.LaunchArguments = launchArguments;
        return this;
    }

    /// <summary>
    /// Устанавливает заголовок вкладки
    /// </summary>
    public ICoreBrowserBuilder SetTabHeader(string? tabHeader)
    {
        _options.TabHeader = tabHeader;
        return this;
    }

    /// <summary>
    /// Устанавливает URL вкладки
    /// </summary>
    public ICoreBrowserBuilder SetTabUrl(string? tabUrl)
    {
        _options.TabUrl = tabUrl;
        return this;
    }

    /// <summary>
    /// Устанавливает таймаут
    /// </summary>
    public ICoreBrowserBuilder SetTimeout(int timeout)
    {
        _options.Timeout = timeout;
        return this;
    }

    /// <summary>
    /// Устанавливает URL-адрес
    /// </summary>
    public ICoreBrowserBuilder SetUrl(string? url)
    {
        _options.Url = url;
        return this;
    }

    /// <summary>
    /// Устанавливает Id вкладки
    /// </summary>
    public ICoreBrowserBuilder SetTabId(int tabId)
    {
        _options.TabId = tabId;
        return this;
    }

    /// <summary>
    /// Устанавливает режим инкогнито
    /// </summary>
    public ICoreBrowserBuilder UseIncognito()
    {
        _options.IsIncognito = true;
        return this;
    }

    /// <summary>
    /// Устанавливает браузер Google Chrome
    /// </summary>
    public ICoreBrowserBuilder UseChrome()
    {
        _options.BrowserType = BrowserType.Chrome;
        return this;
    }

    /// <summary>
    /// Устанавливает браузер Mozilla Firefox
    /// </summary>
    public ICoreBrowserBuilder UseFirefox()
    {
        _options.BrowserType = BrowserType.Firefox;
        return this;
    }

    ///<summary>
    /// Устанавливает браузер Яндекс.Браузер
    /// </summary>
    public ICoreBrowserBuilder UseYandex()
    {
        _options.BrowserType = BrowserType.Yandex;
        return this;
    }

    /// <summary>
    /// Создает экземпляр браузера и завершает инициализацию
    /// </summary>
    public async Task<WebBrowser> BuildAsync()
    {
        // Firefox and Yandex browsers are ChromeCoreBrowser subclasses, so one variable holds any
        // choice.
        ChromeCoreBrowser? webBrowser = null;

        if (_options.BrowserType == BrowserType.Chrome)
            webBrowser = new ChromeCoreBrowser();

        if (_options.BrowserType == BrowserType.Firefox)
            webBrowser = new FirefoxCoreBrowser();

        if (_options.BrowserType == BrowserType.Yandex)
            webBrowser = new YandexCoreBrowser();

        if (webBrowser is null)
            throw new NotImplementedException("Selected browser not supported.");

        // A tab header, else a tab URL (matched in part), names the tab to attach to when no tab
        // id is given.
        var attachTimeout = TimeSpan.FromMilliseconds(_options.Timeout ?? 15_000);
        if (!_options.TabId.HasValue && !string.IsNullOrEmpty(_options.TabHeader))
            _options.TabId = (await ChromeCoreBrowser.AttachByTabHeaderAsync<ChromeCoreBrowser>(_options.TabHeader, attachTimeout, _options.CancellationToken)).TabId;
        if (!_options.TabId.HasValue && !string.IsNullOrEmpty(_options.TabUrl))
            _options.TabId = (await ChromeCoreBrowser.AttachByTabUrlAsync<ChromeCoreBrowser>(_options.TabUrl, false, attachTimeout, _options.CancellationToken)).TabId;

        // With a known tab id, no browser is launched; the instance attaches to that tab and is
        // marked ready.
        if (!_options.TabId.HasValue)
            await InitializeBrowserAsync(webBrowser);
        else
        {
            webBrowser.TabId = _options.TabId.Value;
            webBrowser.IsBrowserReady = true;
        }

        return webBrowser;
    }

    #endregion


    #region Private Methods
    private async Task InitializeBrowserAsync(ChromeCoreBrowser webBrowser)
    {
        // Uses 15 seconds when no timeout is set; the same value bounds both the launch and the
        // first navigation.
        var timeout = _options.Timeout ?? 15_000;
        var incognitoArg = default(string?);

        // Firefox uses its own private-window switch; every other browser gets the Chromium
        // incognito switch.
        if (_options.BrowserType != BrowserType.Firefox && _options.IsIncognito)
            incognitoArg = IncognitoArg;

        if (_options.BrowserType == BrowserType.Firefox && _options.IsIncognito)
            incognitoArg = IncognitoArgFirefox;

        await webBrowser.InitAsync(_options.LaunchArguments, incognitoArg, timeout, _options.CancellationToken)
            .ConfigureAwait(false);

        // Navigates only after initialization has finished, and only when a start URL was given.
        if (!string.IsNullOrEmpty(_options.Url))
            webBrowser.Navigate(_options.Url, timeout);
    }
    #endregion
}
