// Stand-in for the WebDAV client library (namespace WebDav) that the WebDAV jobs and WebDavConfig
// call, which no registry here serves: the members they call, over the HttpClient they hand in.
// PROPFIND (Depth 1, unless the client's default headers name a depth) is answered with the
// multistatus parsed: one resource per response, the requested one first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WebDav
{
	public class RequestParameters
	{
		public IReadOnlyCollection<KeyValuePair<string, string>> Headers { get; set; } = new List<KeyValuePair<string, string>>();
		public CancellationToken CancellationToken { get; set; }
	}

	public class PropfindParameters : RequestParameters { }
	public class GetFileParameters : RequestParameters { }
	public class PutFileParameters : RequestParameters { }
	public class MkColParameters : RequestParameters { }
	public class DeleteParameters : RequestParameters { }

	public class WebDavResponse
	{
		public WebDavResponse(int statusCode, string description)
		{
			StatusCode = statusCode;
			Description = description;
		}

		public int StatusCode { get; }
		public string Description { get; }
		public bool IsSuccessful => StatusCode >= 200 && StatusCode <= 299;
	}

	public sealed class WebDavStreamResponse : WebDavResponse, IDisposable
	{
		private readonly HttpResponseMessage mk_Response;

		public WebDavStreamResponse(HttpResponseMessage ak_Response, Stream ak_Stream)
			: base((int)ak_Response.StatusCode, ak_Response.ReasonPhrase)
		{
			mk_Response = ak_Response;
			Stream = ak_Stream;
		}

		public Stream Stream { get; }

		public void Dispose() => mk_Response.Dispose();
	}

	public sealed class WebDavResource
	{
		public string Uri { get; set; }
		public string DisplayName { get; set; }
		public bool IsCollection { get; set; }
	}

	public sealed class PropfindResponse : WebDavResponse
	{
		public PropfindResponse(int statusCode, string description, IReadOnlyCollection<WebDavResource> resources)
			: base(statusCode, description)
		{
			Resources = resources;
		}

		public IReadOnlyCollection<WebDavResource> Resources { get; }
	}

	public class WebDavClient : IDisposable
	{
		private static readonly XNamespace s_Dav = "DAV:";
		private readonly HttpClient mk_Http;

		public WebDavClient(HttpClient httpClient)
		{
			mk_Http = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
		}

		public async Task<PropfindResponse> Propfind(string requestUri, PropfindParameters parameters)
		{
			HttpRequestMessage lk_Request = Request(new HttpMethod("PROPFIND"), requestUri, parameters);
			if (!mk_Http.DefaultRequestHeaders.Contains("Depth") && !lk_Request.Headers.Contains("Depth"))
				lk_Request.Headers.Add("Depth", "1");
			lk_Request.Content = new StringContent("<?xml version=\"1.0\"?><propfind xmlns=\"DAV:\"><allprop/></propfind>", System.Text.Encoding.UTF8, "application/xml");
			using (HttpResponseMessage lk_Response = await mk_Http.SendAsync(lk_Request, parameters.CancellationToken).ConfigureAwait(false))
			{
				var lk_Resources = new List<WebDavResource>();
				if (lk_Response.IsSuccessStatusCode)
				{
					// Read as bytes: the XML declares its encoding, and Mono refuses a quoted charset (Apache's).
					using (Stream lk_Body = await lk_Response.Content.ReadAsStreamAsync().ConfigureAwait(false))
						foreach (XElement lk_Entry in XDocument.Load(lk_Body).Descendants(s_Dav + "response"))
						lk_Resources.Add(Resource(lk_Entry));
				}
				return new PropfindResponse((int)lk_Response.StatusCode, lk_Response.ReasonPhrase, lk_Resources);
			}
		}

		/// <summary>A resource of the multistatus: its href, its display name (else the href's last segment) and whether it is a collection.</summary>
		private static WebDavResource Resource(XElement ak_Entry)
		{
			string ls_Href = (string)ak_Entry.Element(s_Dav + "href") ?? string.Empty;
			XElement[] lk_Props = ak_Entry.Elements(s_Dav + "propstat")
				.Where(p => ((string)p.Element(s_Dav + "status") ?? " 200 ").Contains(" 200 "))
				.Select(p => p.Element(s_Dav + "prop")).Where(p => p != null).ToArray();
			string ls_Name = lk_Props.Select(p => (string)p.Element(s_Dav + "displayname")).FirstOrDefault(n => !string.IsNullOrEmpty(n));
			// Where a resource has no display name, this stub falls back to the last segment of
			// its href; the WebDav library leaves DisplayName null then.
			return new WebDavResource
			{
				Uri = ls_Href,
				DisplayName = ls_Name ?? Uri.UnescapeDataString(ls_Href.TrimEnd('/').Split('/').Last()),
				IsCollection = lk_Props.Any(p => p.Element(s_Dav + "resourcetype")?.Element(s_Dav + "collection") != null)
			};
		}

		/// <summary>
		/// This stub sends a plain GET; the WebDav library's GetProcessedFile also sends the header
		/// Translate: t.
		/// </summary>
		public async Task<WebDavStreamResponse> GetProcessedFile(string requestUri, GetFileParameters parameters)
		{
			HttpResponseMessage lk_Response = await mk_Http.SendAsync(Request(HttpMethod.Get, requestUri, parameters), HttpCompletionOption.ResponseHeadersRead, parameters.CancellationToken).ConfigureAwait(false);
			return new WebDavStreamResponse(lk_Response, await lk_Response.Content.ReadAsStreamAsync().ConfigureAwait(false));
		}

		public Task<WebDavResponse> PutFile(string requestUri, Stream stream, PutFileParameters parameters)
		{
			HttpRequestMessage lk_Request = Request(HttpMethod.Put, requestUri, parameters);
			lk_Request.Content = new StreamContent(stream);
			return Send(lk_Request, parameters);
		}

		public Task<WebDavResponse> Mkcol(string requestUri, MkColParameters parameters) => Send(Request(new HttpMethod("MKCOL"), requestUri, parameters), parameters);

		public Task<WebDavResponse> Delete(string requestUri, DeleteParameters parameters) => Send(Request(HttpMethod.Delete, requestUri, parameters), parameters);

		private static HttpRequestMessage Request(HttpMethod ak_Method, string as_Uri, RequestParameters ak_Parameters)
		{
			var lk_Request = new HttpRequestMessage(ak_Method, new Uri(as_Uri, UriKind.RelativeOrAbsolute));
			foreach (KeyValuePair<string, string> lk_Header in ak_Parameters.Headers ?? new List<KeyValuePair<string, string>>())
				lk_Request.Headers.TryAddWithoutValidation(lk_Header.Key, lk_Header.Value);
			return lk_Request;
		}

		private async Task<WebDavResponse> Send(HttpRequestMessage ak_Request, RequestParameters ak_Parameters)
		{
			using (HttpResponseMessage lk_Response = await mk_Http.SendAsync(ak_Request, ak_Parameters.CancellationToken).ConfigureAwait(false))
				return new WebDavResponse((int)lk_Response.StatusCode, lk_Response.ReasonPhrase);
		}

		public void Dispose() => mk_Http.Dispose();
	}
}
