/*
 * Serves the web API landing page: IndexHandlerBuilder collects concern builders and, on Build,
 * chains them around a new IndexHandler. The handler answers each request with either an HTML
 * welcome page linking to the documentation URL or, when the settings flag is set, a one-line
 * plain-text greeting.
 */
using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.IO;
using System.Collections.Generic;
using static Core.Globals;

namespace QuaveVik.Handlers;

public class IndexHandlerBuilder : IHandlerBuilder<IndexHandlerBuilder>
{
    /// <summary>
    /// Kept in insertion order and handed to Concerns.Chain in Build.
    /// </summary>
    private readonly List<IConcernBuilder> _concerns = new();

    public IndexHandlerBuilder Add(IConcernBuilder concern)
    {
        _concerns.Add(concern);
        return this;
    }

    public IHandler Build(IHandler parent) => Concerns.Chain(parent, _concerns, (p) => new IndexHandler(p));
}

public class IndexHandler : IHandler
{
    #region Get-/Setters

    public IHandler Parent { get; }

    #endregion

    #region Constructors

    public IndexHandler(IHandler parent) => Parent = parent;

    #endregion

    #region Functionality

    public ValueTask<IResponse> HandleAsync(IRequest request)
    {
        // This is a composite format string whose only placeholder is {0}; any literal brace added
        // later must be doubled or string.Format throws FormatException.
        var htmlPage =
          "<!DOCTYPE html>\r\n<html lang='en'>\r\n<head>\r\n    <meta charset='UTF-8'>\r\n    <meta name='description' content='Get started with the MC Server Soft Developer API' />\r\n    <meta name='viewport' content='width=device-width, initial-scale=1.0'>\r\n    <title>MC Server Soft Developer API</title>\r\n    <link rel='stylesheet' href='https://unpkg.com/simpledotcss/simple.min.css'>\r\n</head>\r\n<body>\r\n  <header>\r\n    <h1>MC Server Soft Developer API</h1>\r\n    <p>Welcome to Developer API!</p>\r\n  </header>\r\n\r\n  <main>\r\n    <p>Please visit our <a href='{0}' target='_blank'>API documentation</a> to learn more.</p>\r\n\r\n<pre>\r\n<code>\r\n888b     d888  .d8888b.   .d8888b.   .d8888b.          d88P  .d8888b.\r\n8888b   d8888 d88P  Y88b d88P  Y88b d88P  Y88b        d88P  d88P  Y88b\r\n88888b.d88888 888    888 Y88b.      Y88b.            d88P        .d88P\r\n888Y88888P888 888         'Y888b.    'Y888b.        d88P        8888'\r\n888 Y888P 888 888            'Y88b.     'Y88b.      Y88b         'Y8b.\r\n888  Y8P  888 888    888       '888       '888       Y88b   888    888\r\n888   '   888 Y88b  d88P Y88b  d88P Y88b  d88P        Y88b  Y88b  d88P\r\n888       888  'Y8888P'   'Y8888P'   'Y8888P'          Y88b  'Y8888P'\r\n</code>\r\n</pre>\r\n\r\n    <p>You can hide this page from the settings.</p>\r\n  </main>\r\n</body>\r\n</html>\r\n";
        htmlPage = string.Format(htmlPage, AppGlobals.UrlLibrary.DocumentationWebApi);

        // Read on every request, so changing the setting affects the next response without
        // rebuilding the handler.
        var hideIntroPage = McssSettings.HideWebApiIntroPage;

        // Body and content type switch together: when hidden, the one-line greeting is sent as
        // text/plain, otherwise the formatted page is sent as text/html.
        return new(request.Respond()
                          .Content(hideIntroPage ? "Welcome to the MC Server Soft API." : htmlPage)
                          .Type(new FlexibleContentType(hideIntroPage ? ContentType.TextPlain : ContentType.TextHtml))
                          .Build());
    }

    /// <summary>
    /// Nothing to prepare; default is an already completed ValueTask.
    /// </summary>
    public ValueTask PrepareAsync() => default;

    /// <summary>
    /// No content elements are reported for this handler.
    /// </summary>
    public IEnumerable<ContentElement> GetContent(IRequest request) => Enumerable.Empty<ContentElement>();

    #endregion
}
