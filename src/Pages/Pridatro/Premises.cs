/*
 * On first load the page fetches all branches from the booking API and starts a fresh booking. It
 * does this by replacing the state service's Pridatro booking model and delivery notes with new
 * empty objects. Rendering places one BranchCard per branch, sorted by Id, each with a thumbnail
 * path looked up by branch Id in a fixed table. The privacy-notice button downloads a
 * language-specific PDF over HTTP and passes it to a JavaScript saveAsFile function as base64.
 */
using CDS.CommonClasses.Data;
using CDSBooking.Api.Dto;
using EasyQBlazor.Components;
using EasyQBlazor.Components.Base;
using EasyQBlazor.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using EasyQBlazor.Enums;
using EasyQBlazor.Models;
using System.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop.Infrastructure;
using EasyQBlazor.Components.Pridatro;

namespace EasyQBlazor.Pages.Pridatro
{
    /// <summary>
    /// Page at /premises rendered with the Pridatro layout; lists every branch returned by the
    /// booking API with a thumbnail, then a button that downloads the privacy notice.
    /// </summary>
    [Layout(typeof(Shared.PridatroLayout))]
    [Route("/premises")]
    public class Premises : BaseComponent
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column flex-fill fadeInAnimation");
            builder.OpenComponent<PridatroHeader>(2);
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n    ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex flex-wrap");
            // Until GetBranches returns, _branches is the empty list set at declaration, so the
            // first render shows only the header and the button; the cards appear on the next
            // render. Sequence numbers 6 to 11 repeat for each branch, which the render-tree diff
            // accepts for loop bodies.
            foreach (var branch in _branches.OrderBy(x => x.Id))
            {
                // FirstOrDefault over KeyValuePair entries yields the default pair (0, null) when
                // nothing matches. A branch Id outside 1–10 therefore gets a null ImageUrl instead
                // of an exception.
                var imageUrl = _imagesById.FirstOrDefault(x => x.Key == branch.Id).Value;
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "d-flex justify-content-center col-12 col-md-6");
                builder.AddAttribute(8, "style", "padding:7%;");
                builder.OpenComponent<BranchCard>(9);
                builder.AddAttribute(10, "Branch", branch);
                builder.AddAttribute(11, "ImageUrl", imageUrl);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n    ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "d-flex flex-fill justify-content-center align-items-center");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "col-6 col-lg-2");
            builder.OpenComponent<PridatroButton>(17);
            builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create(this, SavePrivacyPolicy));
            builder.AddAttribute(19, "Style", PridatroButtonStyle.White);
            builder.AddAttribute(20, "Text", _translate["Privacy notice"]);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            _branches = await _bookingApi.GetBranches();
            // These assignments run only after GetBranches returns. If that call throws, the
            // existing booking state is left as it was.
            _stateService.CurrentPridatroBookingModel = new PridatroBookingDataModel();
            _stateService.CurrentPridatroBookingDeliveryNotes = new PridatroBookingDeliveryNotes();
        }

        /// <summary>
        /// Finds the current language among all languages from the booking API; if
        /// CurrentLanguageId matches none, the click does nothing. The file path is built from the
        /// language's ShortId, so "en" requests ./privacypolicy/en.pdf relative to the HttpClient's
        /// base address. HTTP, network and interop exceptions are caught and only written to the
        /// console.
        /// </summary>
        private async Task SavePrivacyPolicy()
        {
            var languages = await _bookingApi.GetLanguages();
            var language = languages.FirstOrDefault(x => x.Id == _stateService.CurrentLanguageId);

            if (language == null) return;

            try
            {
                var response = await _httpClient.GetAsync("./privacypolicy/" + language.ShortId + ".pdf");
                // An error status throws here, so an error response body is never saved as the PDF.
                response.EnsureSuccessStatusCode();
                var bytes = await response.Content.ReadAsByteArrayAsync();
                // The JavaScript function receives the translated file name with ".pdf" appended,
                // the PDF bytes as a base64 string, and a literal true.
                await _jsRuntime.InvokeVoidAsync("saveAsFile", _translate["Privacy notice"] + ".pdf", Convert.ToBase64String(bytes), true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        [Inject]
        private HttpClient _httpClient { get; set; }

        [Inject] private IWareHouseApi _wareHouseApi { get; set; }

        [Inject] private IETicketApi _eticketApi { get; set; }

        [Inject] private IBookingApi _bookingApi { get; set; }

        [Inject] private IStateService _stateService { get; set; }

        [Inject] private NavigationManager _navigationManager { get; set; }

        [Inject] private IConfiguration _config { get; set; }

        [Inject] private IJSRuntime _jsRuntime { get; set; }

        [Inject] private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }

        [Inject] private BlazorLocalizerService.Interfaces.IBlazorLocalizer _translate { get; set; }

        private List<Branch> _branches = new();

        /// <summary>
        /// Maps a branch Id to a thumbnail path, and several Ids share premise_thumbnail.png.
        /// Lookups scan the list in order, and an Id with no entry gets null.
        /// </summary>
        private List<KeyValuePair<int, string>> _imagesById = new()
        {
            new KeyValuePair<int, string>(1, "./img/pridatro/premise_thumbnail.png"),
            new KeyValuePair<int, string>(2, "./img/pridatro/demo_thumbnail.png"),
            new KeyValuePair<int, string>(3, "./img/pridatro/premise_thumbnail_ctp.jpg"),
            new KeyValuePair<int, string>(4, "./img/pridatro/demo_thumbnail2.png"),
            new KeyValuePair<int, string>(5, "./img/pridatro/premise_thumbnail.png"),
            new KeyValuePair<int, string>(6, "./img/pridatro/premise_thumbnail.png"),
            new KeyValuePair<int, string>(7, "./img/pridatro/premise_thumbnail.png"),
            new KeyValuePair<int, string>(8, "./img/pridatro/premise_thumbnail.png"),
            new KeyValuePair<int, string>(9, "./img/pridatro/premise_thumbnail.png"),
            new KeyValuePair<int, string>(10, "./img/pridatro/premise_thumbnail.png")
        };
    }
}
