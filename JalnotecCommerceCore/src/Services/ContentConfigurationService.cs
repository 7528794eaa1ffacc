/*
 * Loads page content definitions for the shop, search landing, account and VMI main pages from a
 * content management backend, works out whether that backend answers in the Spire or the Classic
 * format, and turns the response into a PageContentManagement model. Before each load, the service
 * posts a content-mode switch through the admin client and sets matching mode cookies on its HTTP
 * client, so the page request that follows returns either live or preview content. Page requests
 * always go to the Spire content service first. A response with status 200 and page information
 * marks the backend as Spire; otherwise it counts as Classic, and the page is fetched again from
 * the Classic mobile content service. Spire pages have their page widgets converted into the app's
 * widget types, localized to the current session language. Live loads are stored per content type,
 * and that stored copy or a JSON resource bundled in the assembly is used when the network returns
 * nothing usable.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Jalnotec.Commerce.API;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.ContentManagement;
using Jalnotec.Commerce.API.Models.ContentManagement.Pages;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Models.ContentManagement.Converters;
using Jalnotec.Commerce.API.Services;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Newtonsoft.Json;

namespace Jalnotec.Commerce.Core.Services
{
    /// <summary>
    /// CurrentCMSMode, CurrentContentMode and the signature cookie are instance state that each
    /// load overwrites as a side effect. After any call they describe the most recent load, not a
    /// particular content type.
    /// </summary>
    public class ContentConfigurationService : ServiceBase, IContentConfigurationService
    {

        /// <summary>
        /// Written only by GetContentManagement, on every page request. Until the first request it
        /// holds the enum's default value.
        /// </summary>
        public CMSMode CurrentCMSMode { get; private set; }
        /// <summary>
        /// Starts as Live. It changes only after a switch has succeeded: SwitchToViewContentMode
        /// sets it to Live and SwitchToPreviewContentMode sets it to Preview.
        /// </summary>
        public ContentMode CurrentContentMode { get; private set; } = ContentMode.Live;

        #region CMS specific constants

        /// <summary>
        /// Blipp content management constants
        /// </summary>
        #region Blipp

        //Page Options
        private const string ShopContentPageName = "shop";

        /// <summary>
        /// Each page name is paired with a persistence key in GetKeysForContentType. The page name
        /// is sent to the content services, and the key addresses the device copy in cacheService.
        /// </summary>
        private const string ShopContentManagementPersistenceKey = "ShopContentManagementPersistenceKey";

        private const string SearchLandingContentPageName = "search";

        private const string SearchLandingContentManagementPersistenceKey = "SearchLandingContentManagementPersistenceKey";

        private const string AccountContentPageName = "account";

        private const string AccountContentManagementPersistenceKey = "AccountContentManagementPersistenceKey";

        private const string VmiMainContentPageName = "vmimain";

        private const string VmiMainContentManagementPersistenceKey = "VmiMainContentManagementPersistenceKey";

        /// <summary>
        /// The {0} placeholder takes a ContentModeType value. For example, "viewing" produces
        /// "/contentadmin/shell/switchtocontentmode?contentmode=viewing". This URI is used only
        /// when CurrentCMSMode is Classic; otherwise the Spire URI below is used.
        /// </summary>
        private const string SwitchContentModeFormatUri = "/contentadmin/shell/switchtocontentmode?contentmode={0}";

        #endregion //Blipp

        /// <summary>
        /// Spire content management constants
        /// </summary>
        #region Spire

        private const string SwitchSpireContentModeFormatUri = @"/api/internal/contentAdmin/SwitchContentMode?ContentMode={0}";

        #endregion //Spire

        private readonly IMobileContentService mobileContentService;
        private readonly IMobileSpireContentService mobileSpireContentService;
        private readonly IAdminClientService adminClientService;
        private readonly IAdminAuthenticationService adminAuthenticationService;
        private readonly IAppConfigurationService appConfigurationService;
        private readonly ISessionService sessionService;
        /// <summary>
        /// Set from adminClientService each time a switch succeeds for an authenticated admin, and
        /// sent on Client together with the mode cookie. It stays null until the first successful
        /// switch.
        /// </summary>
        private Cookie cmsCurrentContentModeSignartureCookie = null;
        /// <summary>
        /// Sent for live (view) mode when an admin is authenticated.
        /// </summary>
        private readonly Cookie cmsCurrentContentModeViewingCookie = new Cookie("cms_CurrentContentMode", "Viewing");
        /// <summary>
        /// Carries the value "Previewing" and is sent for preview mode whether the backend is Spire
        /// or Classic.
        /// </summary>
        private readonly Cookie cmsCurrentContentModeEditingCookie = new Cookie("cms_CurrentContentMode", "Previewing");
        /// <summary>
        /// This empty-valued cookie and the one below are set on Client for users who are not
        /// authenticated, so their requests carry blank mode and signature values.
        /// </summary>
        private readonly Cookie cmsCurrentContentModeSignartureCookieDelete = new Cookie("cms_CurrentContentModeSignature",string.Empty);
        private readonly Cookie cmsCurrentContentModeCookieDelete = new Cookie("cms_CurrentContentMode", string.Empty);

        /// <summary>
        /// Mode strings placed in the switch URIs. Live mode always uses "viewing". Preview uses
        /// "editing" on Spire and "previewing" on Classic.
        /// </summary>
        private static class ContentModeType
        {
            public const string Viewing = "viewing";
            public const string Previewing = "previewing";
            public const string Editing = "editing";
        }

        #endregion  //CMS specific constants

        /// <summary>
        /// The first four services go to ServiceBase, which exposes the cacheService,
        /// TrackingService, Client and DeserializeModel members used throughout. The remaining
        /// services are stored for the CMS calls.
        /// </summary>
        public ContentConfigurationService(IClientService clientService,
            INetworkService networkService,
            ITrackingService trackingService,
            ICacheService cacheService,
            ISessionService sessionService,
            IMobileContentService mobileContentService,
            IMobileSpireContentService mobileSpireContentService,
            IAdminClientService adminClientService,
            IAdminAuthenticationService adminAuthenticationService,
            IAppConfigurationService appConfigurationService) : base(clientService, networkService, trackingService, cacheService)
        {
            this.sessionService = sessionService;
            this.mobileContentService = mobileContentService;
            this.mobileSpireContentService = mobileSpireContentService;
            this.adminClientService = adminClientService;
            this.adminAuthenticationService = adminAuthenticationService;
            this.appConfigurationService = appConfigurationService;
        }

        /// <summary>
        /// Tries to get the persisted PageContentManagement for a content type
        /// </summary>
        /// <param name="contentType">ContentType of a content to lookup</param>
        /// <returns></returns>
        public async Task<PageContentManagement> GetPersistedLiveContentManagement(ContentType contentType)
        {
            try
            {
                // Only Item2, the persistence key, is needed here. Item1 is the page name sent to
                // the CMS.
                var keys = GetKeysForContentType(contentType);
                PageContentManagement persistedContentManagement = null;

                //attempt to obtain the required content management from from persistence and deserialize
                var contentManagementData = await cacheService.LoadPersistedData(keys.Item2).ConfigureAwait(true);
                // If nothing is stored under the key, the method skips decoding and returns null.
                if (contentManagementData != null)
                {
                    // Decodes the whole byte array as UTF-8, the same encoding
                    // PersistContentManagementData uses when writing.
                    string contentMgmtString = Encoding.UTF8.GetString(contentManagementData, 0, contentManagementData.Length);
                    if (contentMgmtString != null)
                    {
                        // Deserialization runs the Spire widget transform when CurrentCMSMode is
                        // Spire or when the stored data itself carries Spire page information.
                        persistedContentManagement = await DeserializeContentManegementString(contentMgmtString);
                    }
                }

                // Null means either nothing was stored or the stored text did not deserialize into
                // the model.
                return persistedContentManagement;
            }
            catch (Exception exception)
            {
                // Any failure in loading or decoding is recorded and then treated the same as
                // having no stored data.
                TrackingService.TrackException(exception);
                //could not find persisted content management
                return null;
            }
        }
        /// <summary>
        /// Tries to get PageContentManagement from spire/blipp for a given content type 
        /// If got the csms content management - persists it on a device
        /// If not, for the account page tries the persisted one, then the json file included in app package
        /// </summary>
        /// <param name="contentType">ContentType of a content to lookup</param>
        /// <param name="useCache">default true</param>
        /// <returns></returns>
        public async Task<PageContentManagement> LoadAndPersistLiveContentManagement(ContentType contentType, bool useCache = true)
        {
            //call cms to get the expected live version
            if (!await SwitchToViewContentMode(contentType).ConfigureAwait(true))
            {
                // The view switch fails only for an authenticated admin whose switch post did not
                // return OK. In that case no fallback runs, not even for Account.
                return null;
            }
            PageContentManagement loadedContentManagement = null;
            // In Classic mode this string may already be the stored copy or the bundled JSON,
            // because the helper falls back on its own when the download is empty.
            var responseString = await GetPageContentManagmentStringRepresentationForContentType(contentType, useCache).ConfigureAwait(true);

            if (responseString != null)
            {
                //verify whether the content we obtained from cms is as expected
                loadedContentManagement = await DeserializeContentManegementString(responseString);
                //attempt to persist the response data
                if (loadedContentManagement != null)
                {
                    // Only a response that deserialized is persisted, so malformed text never
                    // replaces a good stored copy. The raw string is stored, not the transformed
                    // model.
                    await PersistContentManagementData(responseString, contentType);
                }
            }
            // loaded content management is null
            if (loadedContentManagement == null && contentType == ContentType.Account)
            {
                // Only the Account page gets this extra fallback. Other content types return null
                // when the load produced no model.
                loadedContentManagement = await GetPersistedLiveContentManagement(contentType);
                //No persisted data
                if (loadedContentManagement == null)
                {
                    // The bundled resource is read twice: here as text to persist, and inside
                    // GetDefaultLocalContentManagement to deserialize. It is stored only when both
                    // steps succeed, so later calls to GetPersistedLiveContentManagement find it.
                    var localResultString = GetDefaultLocalContentManagementStringRepresentation(contentType);
                    loadedContentManagement = await GetDefaultLocalContentManagement(contentType);
                    if (localResultString != null && loadedContentManagement != null)
                    {
                        await PersistContentManagementData(localResultString, contentType);
                    }
                }
            }
            return loadedContentManagement;
        }

        /// <summary>
        /// Get a PageContentManagement model from current preview (editing) version
        /// </summary>
        /// <param name="contentType">For which ContentType do we speak of?</param>
        /// <param name="useCache">Optionally use cached version</param>
        /// <returns></returns>
        public async Task<PageContentManagement> LoadPreviewContentManagement(ContentType contentType, bool useCache = false)
        {
            //call cms to get the expected preview version
            if (!await SwitchToPreviewContentMode(contentType).ConfigureAwait(true))
            {
                // Preview requires an authenticated admin and a successful switch. Otherwise the
                // result is null.
                return null;
            }
            PageContentManagement loadedContentManagement = null;
            // useCache defaults to false for preview, so that current edits are fetched rather
            // than an older cached response.
            var responseString = await GetPageContentManagmentStringRepresentationForContentType(contentType, useCache).ConfigureAwait(true);

            if (responseString != null)
            {
                //verify whether the content we obtained from cms is as expected
                loadedContentManagement = await DeserializeContentManegementString(responseString);
            }

            // Preview content is never persisted, which leaves the stored live copy untouched.
            return loadedContentManagement;
        }

        /// <summary>
        /// CMS specific call to switch user cookie to view the live content
        /// </summary>
        /// <param name="contentType">Content type for which we want the live version</param>
        /// <returns></returns>
        private async Task<bool> SwitchToViewContentMode(ContentType contentType)
        {
            //check if user is authenticated 
            if (await adminAuthenticationService.IsAuthenticatedAsync())
            {
                //switch to view mode
                if (!await ChangeClientServicesContentMode(contentType, ContentModeType.Viewing))
                {
                    // When the switch fails, the cookies and CurrentContentMode keep their
                    // previous values.
                    return false;
                }
                //set the cms cookies in the Http client
                cmsCurrentContentModeSignartureCookie = adminClientService.CMSCurrentContentModeSignartureCookie;
                // The signature cookie is read from adminClientService only after
                // ChangeClientServicesContentMode reported success, and it is sent together with
                // the viewing mode cookie.
                Client.SetCookie(cmsCurrentContentModeViewingCookie);
                Client.SetCookie(cmsCurrentContentModeSignartureCookie);
            }
            //user not authenticated
            else
            {
                // No switch request is made for users who are not authenticated. The blank cookies
                // are set and the method still returns true, so live loading continues.
                Client.SetCookie(cmsCurrentContentModeCookieDelete);
                Client.SetCookie(cmsCurrentContentModeSignartureCookieDelete);
            }
            // Both branches end in Live mode.
            CurrentContentMode = ContentMode.Live;
            return true;
        }

        /// <summary>
        /// CMS specific call to switch user cookie to view the current editing content
        /// </summary>
        /// <param name="contentType">Content type for which we want the preview version</param>
        /// <returns></returns>
        private async Task<bool> SwitchToPreviewContentMode(ContentType contentType)
        {
            //check if user is authenticated 
            if(await adminAuthenticationService.IsAuthenticatedAsync() == false){
                // Unlike the view switch, preview has no fallback for anonymous users.
                return false;
            }

            //Authenticated user - switch to edit mode
            string newCmsMode = CurrentCMSMode == CMSMode.Spire ? ContentModeType.Editing : ContentModeType.Previewing;
            if (!await ChangeClientServicesContentMode(contentType, newCmsMode))
            {
                return false;
            }
            //set the cms cookies in the Http client
            cmsCurrentContentModeSignartureCookie = adminClientService.CMSCurrentContentModeSignartureCookie;
            Client.SetCookie(cmsCurrentContentModeEditingCookie);
            Client.SetCookie(cmsCurrentContentModeSignartureCookie);
            // Set only after the cookies are in place; a failed switch leaves the previous mode.
            CurrentContentMode = ContentMode.Preview;
            return true;
        }

        /// <summary>
        /// performs the changing of the content mode on spire and blipp
        /// </summary>
        /// <param name="contentType">content type to retrieve</param>
        /// <param name="newContentMode">which content mode to switch to</param>
        /// <returns></returns>
        private async Task<bool> ChangeClientServicesContentMode(ContentType contentType, string newContentMode)
        {

            //set the current cms mode
            var keys = GetKeysForContentType(contentType);
            // The Spire page request is made only so that CurrentCMSMode is refreshed before the
            // switch URI is chosen. Its response is discarded, and caching is off so the result
            // reflects the backend now.
            await GetContentManagement(false, keys.Item1);

            //Call SCMS to switch content
            var changeContentModeUri = CurrentCMSMode == CMSMode.Classic ?
                string.Format(SwitchContentModeFormatUri, newContentMode) :
                string.Format(SwitchSpireContentModeFormatUri, newContentMode);

            // The post has no body and uses ServiceBase's DefaultRequestTimeout.
            var switchResult = await adminClientService.PostAsync(changeContentModeUri, null, DefaultRequestTimeout).ConfigureAwait(true);
            bool success = false;
            // Only exactly 200 OK counts as success. Any other status, including other 2xx codes,
            // makes the switch fail.
            if (switchResult.StatusCode == HttpStatusCode.OK)
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// returns the corresponding keys for the provided content type
        /// </summary>
        /// <param name="contentType">content type for which the keys are sought</param>
        /// <returns></returns>
        private (string, string) GetKeysForContentType(ContentType contentType)
        {
            // Maps each supported content type to its page name and persistence key. Any other
            // value returns (null, null), which leads to a null page name for the CMS and a null
            // key for storage.
            switch (contentType)
            {
                case ContentType.Shop:
                    return (ShopContentPageName, ShopContentManagementPersistenceKey);
                case ContentType.SearchLanding:
                    return (SearchLandingContentPageName, SearchLandingContentManagementPersistenceKey);
                case ContentType.Account:
                    return (AccountContentPageName, AccountContentManagementPersistenceKey);
                case ContentType.VmiMain:
                    return (VmiMainContentPageName, VmiMainContentManagementPersistenceKey);
                default:
                    return (null, null);
            }
        }
        //Get string representation of the content type
        private async Task<string> GetPageContentManagmentStringRepresentationForContentType(ContentType contentType, bool useCache)
        {

            var keys = GetKeysForContentType(contentType);
            // Always asks Spire first. This call also sets CurrentCMSMode, and in Spire mode its
            // response is the result.
            var responseString = await GetContentManagement(useCache, keys.Item1);

            //Blipp specific
            if (CurrentCMSMode == CMSMode.Classic)
            {
                // In Classic mode the Spire response is discarded and the page is fetched again
                // from the Classic service with the same page name and cache setting.
                responseString = await mobileContentService.GetPageContenManagmentString(keys.Item1, useCache).ConfigureAwait(true);
                // downloaded content is null
                if (string.IsNullOrEmpty(responseString))
                {
                    // An empty Blipp download falls back to the stored live content and then to
                    // the bundled JSON, so content is available without a network.
                    byte[] persistedData = null;
                    try
                    {
                        // A storage failure is recorded and treated as no stored data, which leads
                        // to the bundled JSON below.
                        persistedData = await cacheService.LoadPersistedData(keys.Item2).ConfigureAwait(true);
                    }
                    catch (Exception exception)
                    {
                        TrackingService.TrackException(exception);
                    }
                    // For example, an empty Classic download for "search" with nothing stored
                    // returns the text of the bundled search.json resource, or null if that
                    // resource is missing.
                    responseString = persistedData != null
                        ? Encoding.UTF8.GetString(persistedData, 0, persistedData.Length)
                        : GetDefaultLocalContentManagementStringRepresentation(contentType);
                }
            }

            return responseString;
        }

        /// <summary>
        /// Fetches the raw page text from the Spire service and classifies the backend from it. The
        /// raw string is returned whichever mode is chosen.
        /// </summary>
        private async Task<string> GetContentManagement(bool useCache, string pageKey)
        {
            //Spire specific - determines an operative CMS
            var responseString = await mobileSpireContentService.GetPageContenManagmentString(pageKey, useCache).ConfigureAwait(true);

            // Uses ServiceBase's DeserializeModel with the four content-management converters, the
            // same set used everywhere in this class.
            var csmsContent = DeserializeModel<PageContentManagement>(responseString, new WidgetConverter(), new ActionConverter(), new PageTypeConverter(), new PageWidgetTypeConverter());
            // The backend counts as Spire only for a non-null model whose StatusCode is 200 and
            // which has PageInformation. Every other case, including a null result, counts as
            // Classic.
            CurrentCMSMode = (csmsContent != null && csmsContent.StatusCode == 200 && csmsContent.PageInformation != null) ? CMSMode.Spire : CMSMode.Classic;
            return responseString;
        }
        //Special case when there's no network available
        private string GetDefaultLocalContentManagementStringRepresentation(ContentType contentType)
        {
            try
            {
                var currentPageKey = GetKeysForContentType(contentType).Item1;
                // The JSON files are embedded resources of the assembly that contains the
                // Resources type.
                var assemblyWithIncludedJson = typeof(Resources).GetTypeInfo().Assembly;
                // For Shop the result is
                // "Jalnotec.Commerce.Core.Services.ContentManagement.shop.json". The file must be
                // embedded under exactly that name.
                var resourcePath = $"Jalnotec.Commerce.Core.Services.ContentManagement.{currentPageKey}.json";

                // GetManifestResourceStream returns null for a missing resource, and the
                // StreamReader constructor then throws. That includes the null page name of an
                // unmapped type, so a missing file ends in the catch below and returns null.
                using (System.IO.StreamReader r = new System.IO.StreamReader(assemblyWithIncludedJson.GetManifestResourceStream(resourcePath)))
                {
                    return r.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                TrackingService.TrackException(ex);
                return null;
            }
        }

        /// <summary>
        /// Produces the model from the bundled JSON. The result is null if the resource is missing
        /// or does not deserialize.
        /// </summary>
        private async Task<PageContentManagement> GetDefaultLocalContentManagement(ContentType contentType)
        {
            var defaultDataString = GetDefaultLocalContentManagementStringRepresentation(contentType);
            return await DeserializeContentManegementString(defaultDataString);
        }


        private async Task<PageContentManagement> DeserializeContentManegementString(string stringData)
        {
            // Null or empty input returns null without recording an exception.
            if (string.IsNullOrEmpty(stringData))
            {
                return null;
            }

            try
            {
                
                var result = DeserializeModel<PageContentManagement>(stringData, new WidgetConverter(), new ActionConverter(), new PageTypeConverter(), new PageWidgetTypeConverter());
                // The Spire transform runs either when the last page request classified the
                // backend as Spire, or when this text itself has status 200 and PageInformation. A
                // stored Spire page is therefore still transformed after a Classic classification.
                if (CurrentCMSMode == CMSMode.Spire || (result != null && result.StatusCode == 200 && result.PageInformation != null))
                {
                    await TransformWidgetSpireCMS(result);
                }

                // Widgets built by the transform are added to this same object before it is
                // returned.
                return result;

            }
            catch(Exception ex)
            {
                // Exceptions from the converters or from the transform land here, so a single bad
                // widget makes the whole page come back as null.
                TrackingService.TrackException(ex);
                 //if an exception is thrown, that means that model didn't match expected
                return null;
            }
        }

        /// <summary>
        /// Rewrites a Spire page in place. It sets PageInformation.Title and appends exactly one
        /// app Widget for each entry in PageInformation.Widgets, in the same order and with the
        /// same Id. It does nothing when there is no PageInformation.
        /// </summary>
        private async Task TransformWidgetSpireCMS(PageContentManagement result)
        {
            if (result?.PageInformation != null)
            {
                // The cached session is preferred, and the session service is asked only when none
                // is cached. The language Id of this session decides every localized lookup below.
                var session = sessionService.CurrentSession ?? await sessionService.GetCurrentSession();
                if (result.TextLocalized != null)
                {
                    // Title maps language Ids to text. The first entry whose key equals the
                    // session language Id becomes the page title. If no entry matches, the title
                    // is left unchanged and the Name fallback below is not used.
                    var title = result.TextLocalized.Title.ToObject<Dictionary<string, string>>();
                    foreach (object item in title)
                    {
                        // The null-conditional on session makes a missing session count as no
                        // match here.
                        var key = session?.Language != null && session.Language.Id.Equals(((dynamic)item).Key);
                        if (key)
                        {
                            result.PageInformation.Title = ((dynamic)item).Value;
                            break;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(result.PageInformation?.Name))
                {
                    // Name becomes the title only when the page has no localized text at all.
                    result.PageInformation.Title = result.PageInformation?.Name;
                }

                if (result.PageInformation.Widgets != null)
                {
                    // The list is created only if absent. Any widgets already present are kept,
                    // and the converted ones are appended after them.
                    if (result.Widgets == null)
                    {
                        result.Widgets = new List<Widget>();
                    }

                    foreach (var widget in result.PageInformation.Widgets)
                    {
                        Widget pageWidget;

                        switch (widget.Type)
                        {
                            case WidgetType.Carousel:
                                var carousel = new CarouselWidget();

                                if (widget.PageWidgetFields != null)
                                {
                                    carousel.TimerSpeed = widget.PageWidgetFields.TimerSpeed.Value;
                                    carousel.AnimationSpeed = widget.PageWidgetFields.AnimationSpeed.Value;

                                    //From Content Admin
                                    if (widget?.PageWidgetFields?.Slides != null && widget.PageWidgetFields.Slides.Count > 0)
                                    {
                                        carousel.ChildWidgets = new List<CarouselSlideWidget>();
                                        foreach (var slide in widget.PageWidgetFields.Slides)
                                        {
                                            var slideWidget = new CarouselSlideWidget()
                                            {
                                                ImagePath = slide.Slide.Image,
                                                Link = slide.Slide.Link,
                                                PrimaryText = slide.Slide.Heading,
                                                PrimaryTextColorHex = slide.Slide.HeadingColor,
                                                SecondaryText = slide.Slide.Subheading,
                                                SecondaryTextColorHex = slide.Slide.SubheadingColor,
                                                TextJustification = slide.Slide.TextAlignment
                                            };
                                            carousel.ChildWidgets.Add(slideWidget);
                                        }
                                    }
                                    else if (widget?.TextLocalized?.Slides != null)
                                    {
                                        carousel.ChildWidgets = new List<CarouselSlideWidget>();
                                        //Slides are under 'TextLocalized.Slides' object
                                        dynamic slides = widget.TextLocalized.Slides.ToObject<Dictionary<object, object>>();
                                        foreach (var item in slides)
                                        {
                                            // This loop does not stop at the first match, so every
                                            // entry whose key equals the language Id contributes
                                            // slides.
                                            var key = session.Language != null && session.Language.Id.Equals(item.Key);
                                            if (key)
                                            {
                                                //If there are localized slides for current session they are serialized as string
                                                var localizedSlides = DeserializeModel<List<PageSlide>>(item.Value.ToString(), new WidgetConverter(), new ActionConverter(), new PageTypeConverter(), new PageWidgetTypeConverter());
                                                //If there are localized values
                                                if (localizedSlides != null)
                                                {
                                                    foreach (var slide in localizedSlides)
                                                    {
                                                        var slideWidget = new CarouselSlideWidget()
                                                        {
                                                            ImagePath = slide.Slide.Image,
                                                            Link = slide.Slide.Link,
                                                            PrimaryText = slide.Slide.Heading,
                                                            PrimaryTextColorHex = slide.Slide.HeadingColor,
                                                            SecondaryText = slide.Slide.Subheading,
                                                            SecondaryTextColorHex = slide.Slide.SubheadingColor,
                                                            TextJustification = slide.Slide.TextAlignment
                                                        };
                                                        carousel.ChildWidgets.Add(slideWidget);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }

                                pageWidget = carousel;
                                break;
                            case WidgetType.CarouselSlide:
                                // A standalone slide widget carries only its Id, which is set
                                // after the switch.
                                pageWidget = new CarouselSlideWidget();
                                break;
                            case WidgetType.Actions:
                                var actions = new ActionsWidget();
                                // Actions is always a non-null list, even when no links are found.
                                actions.Actions = new List<ActionsWidget.Action>();
                                // Layout is read only when PageWidgetFields is present.
                                if (widget.PageWidgetFields != null)
                                {
                                    // Layout is left at the widget's default when there are no
                                    // fields.
                                    actions.Layout = widget.PageWidgetFields.Layout;
                                }

                                //From Content Admin
                                if (widget.PageWidgetFields?.Links != null)
                                {
                                    // Links entered through content admin take precedence over the
                                    // localized links in TextLocalized.
                                    foreach (var link in widget.PageWidgetFields?.Links)
                                    {
                                        actions.Actions.Add(link.Action);
                                    }
                                }
                                //From Mobile App
                                else if (widget?.TextLocalized?.Links != null)
                                {
                                    //Links are under 'TextLocalized.Links' object
                                    dynamic links = widget.TextLocalized.Links.ToObject<Dictionary<object, object>>();
                                    foreach (var item in links)
                                    {
                                        var key = session.Language != null && session.Language.Id.Equals(item.Key);
                                        if (key)
                                        {
                                            //If there are localized links for current session they are serialized as string
                                            var localizedLinks = DeserializeModel<List<PageLink>>(item.Value.ToString(), new WidgetConverter(), new ActionConverter(), new PageTypeConverter(), new PageWidgetTypeConverter());
                                            //If there are localized values
                                            if (localizedLinks != null)
                                            {
                                                foreach (var link in localizedLinks)
                                                {
                                                    actions.Actions.Add(link.Action);
                                                }
                                            }
                                            // Stops at the first language match, so only one
                                            // localized link list is used.
                                            break;
                                        }
                                    }
                                }

                                pageWidget = actions;
                                break;
                            case WidgetType.ProductCarousel:
                                var productCarousel = new ProductCarouselWidget();

                                if(widget?.PageWidgetFields != null)
                                {
                                    // The field names map across as follows: DisplayProductsFrom
                                    // becomes DisplayTopSellersFrom, ShowPrice becomes
                                    // DisplayPrice, and ShowPartNumbers becomes
                                    // DisplayPartNumbers.
                                    productCarousel.CarouselType = widget.PageWidgetFields.CarouselType;
                                    productCarousel.DisplayTopSellersFrom = widget.PageWidgetFields.DisplayProductsFrom;
                                    productCarousel.SelectedCategoryIds = widget.PageWidgetFields.SelectedCategoryIds;
                                    productCarousel.DisplayPrice = widget.PageWidgetFields.ShowPrice;
                                    productCarousel.DisplayPartNumbers = widget.PageWidgetFields.ShowPartNumbers;
                                }
                                if (widget?.TextLocalized != null)
                                {
                                    // The title is picked the same way as the page title: the
                                    // first entry matching the session language wins, and with no
                                    // match Title stays unset.
                                    var title = widget.TextLocalized.Title.ToObject<Dictionary<string, string>>();
                                    foreach (var item in title)
                                    {
                                        var key = session.Language != null && session.Language.Id.Equals(((dynamic)item).Key);
                                        if (key)
                                        {
                                            productCarousel.Title = ((dynamic)item).Value;
                                            break;
                                        }
                                    }
                                }
                                pageWidget = productCarousel;
                                break;
                            case WidgetType.SearchHistory:
                                var searchHistory = new SearchHistoryWidget();

                                if (widget.PageWidgetFields != null)
                                {
                                    // ItemsCount is set only when PreviousSearches has a value;
                                    // otherwise the widget keeps its default count.
                                    if (widget.PageWidgetFields.PreviousSearches.HasValue)
                                    {
                                        searchHistory.ItemsCount = widget.PageWidgetFields.PreviousSearches.Value;
                                    }
                                }
                                if(widget?.TextLocalized != null)
                                {
                                    var title = widget.TextLocalized.Title.ToObject<Dictionary<string, string>>();
                                    foreach (var item in title)
                                    {
                                        var key = session.Language != null && session.Language.Id.Equals(((dynamic)item).Key);
                                        if (key)
                                        {
                                            searchHistory.Title = ((dynamic)item).Value;
                                            break;
                                        }
                                    }
                                }
                                pageWidget = searchHistory;
                                break;
                            case WidgetType.None:
                            default:
                                // WidgetType.None and any type not handled above become a plain
                                // Widget, so the Id and the list order are still kept.
                                pageWidget = new Widget();
                                break;
                        }

                        // Every branch assigns pageWidget, so the Id copy and the append apply to
                        // each source widget.
                        pageWidget.Id = widget.Id;
                        result.Widgets.Add(pageWidget);
                    }
                }


            }
        }

        /// <summary>
        /// Stores the raw response as UTF-8 bytes under the content type's persistence key.
        /// GetPersistedLiveContentManagement and the Classic fallback read it back from there.
        /// </summary>
        private async Task PersistContentManagementData(string responseString, ContentType contentType)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(responseString);
            var keys = GetKeysForContentType(contentType);
            await cacheService.PersistData(keys.Item2, bytes).ConfigureAwait(true);
        }
    }
}
