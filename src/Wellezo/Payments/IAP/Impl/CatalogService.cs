/*
 * Downloads the product catalog as JSON, retrying only on timeouts, and checks an HMAC-SHA256
 * digest of the catalog list against the shared key before reading any product. Each entry becomes
 * a CatalogProduct, and entries that are not objects or fail IsValid are logged and skipped. The
 * result is written to the ref only when the response parses and its digest matches; every other
 * outcome leaves the ref untouched.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using Wellezo.Core.JsonUtil;
using Wellezo.Core.Net;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;

namespace Wellezo.Payments.IAP.Impl
{
	public class CatalogService : ICatalogService 
	{
		private const int MaxRetries = 3;
		private readonly IWebClient webClient;
		private string url;
		private int timeout;
		private string sharedKey;
		private static readonly Wellezo.Core.ZLogger.Logger logger = new Wellezo.Core.ZLogger.Logger(typeof(CatalogService));

		public CatalogService(IWebClient webClient, string url, int timeout, string sharedKey)
		{
			this.webClient = webClient;
			this.url = url;
			this.timeout = timeout;
			this.sharedKey = sharedKey;
		}

		public IEnumerator GetProducts(Ref<List<CatalogProduct>> catalogProductsRef)
		{
			string responseString = string.Empty;
			WebError error = WebError.None;
			// Makes at most MaxRetries attempts and repeats only while the last recorded error is
			// a timeout; both the text and the error carry over from earlier attempts.
			for (var retryCount = 0; retryCount < MaxRetries; retryCount++)
			{
				var webRequest = this.webClient.CreateRequest(this.url);
				webRequest.Timeout = this.timeout;
				Task<WebResult> sendTask = webRequest.Send();
				yield return sendTask;
				if (sendTask.Result.Response != null)
				{
					responseString = sendTask.Result.Response.Text;
				}
				if (sendTask.Result.ErrorInfo != null)
				{
					error = sendTask.Result.ErrorInfo.Error.ErrorType;
				}
				if (error != WebError.Timeout)
				{
					break;
				}
			}

			if (string.IsNullOrEmpty(responseString))
			{
				// An empty body is logged only when no network error was recorded, so failed
				// requests end silently here.
				if (error == WebError.None)
				{
					var parameters = new Dictionary<string, object>();
					parameters.Add("code", "s3_catalog_failure");
					parameters.Add("message", "s3_responce_null_or_empty");
					LogService.Error(parameters);
				}

				yield break;
			}

			var response = Json.Deserialize(responseString) as Dictionary<string, object>;
			List<CatalogProduct> catalogProducts = new List<CatalogProduct>();
			// A body that is not a JSON object ends the coroutine with no log and no result.
			if (response != null)
			{
				var digest = response.GetString("digest");
				var catalogList = response.GetListOrDefault<object>("catalog");
				if (catalogList == null)
				{
					var parameters = new Dictionary<string, object>();
					parameters.Add("code", "s3_catalog_failure");
					parameters.Add("message", "s3_catalog_empty");
					LogService.Error(parameters);
					yield break;
				}

				// The digest is checked against this re-serialization of the parsed list rather
				// than the downloaded text, so it matches only when the digest was computed over
				// identical text.
				var catalogString = Json.Serialize(catalogList);
				if (!VerifyCatalog(catalogString, digest, sharedKey))
				{
					var parameters = new Dictionary<string, object>();
					parameters.Add("code", "s3_catalog_failure");
					parameters.Add("message", "s3_catalog_invalid_digest");
					LogService.Error(parameters);
					yield break;
				}
		
				foreach (var productObject in catalogList)
				{
					var product = productObject as Dictionary<string, object>;
					if (product == null)
					{
						var parameters = new Dictionary<string, object>();
						parameters.Add("code", "s3_catalog_failure");
						parameters.Add("message", "s3_catalog_object_not_dictionary");
						parameters.Add("catalog_string", catalogString);
						LogService.Error(parameters);
						continue;
					}

					var catalogProduct = new CatalogProduct();
					catalogProduct.Id = product.GetString("id");
					// A missing game_sku_id becomes 0, which IsValid rejects.
					catalogProduct.GameSkuId = product.GetInt("game_sku_id", 0);
					catalogProduct.Category = product.GetString("category");
					catalogProduct.ImageUrl = product.GetString("image_url");
					catalogProduct.ProductId = product.GetString("product_id");
					catalogProduct.Priority = product.GetInt("priority", 0);
					catalogProduct.Tags = product.GetListOrDefault<string>("tags");
					catalogProduct.Metadata = product.GetDictionaryOrDefault("metadata");
					// Always a fresh dictionary, filled from the entry's adjustments object.
					catalogProduct.Adjustments = new Dictionary<string, long>();
					var adjustments = product.GetDictionaryOrDefault("adjustments");
					Action<string, long> storeAdjustment = (key, value) => 
					{
						catalogProduct.Adjustments.Add(key, value);
					};
					adjustments.SafeForEach(storeAdjustment);
										
					if (catalogProduct.IsValid())
					{
						catalogProducts.Add(catalogProduct);
					}
					else
					{
						var parameters = new Dictionary<string, object>();
						parameters.Add("code", "s3_catalog_failure");
						parameters.Add("message", "s3_catalog_product_invalid");
						parameters.Add("product_id", catalogProduct.Id);
						LogService.Error(parameters);
					}
				}

				// Even if every entry was rejected, an empty list is still stored.
				catalogProductsRef.Value = catalogProducts;
			}
		}

		/// <summary>
		/// Computes HMAC-SHA256 of the UTF-8 data with the UTF-8 key and compares the hex form
		/// without regard to case; bytes 0x0A and 0xFF give "0A-FF" from BitConverter and "0AFF"
		/// once the dashes are removed.
		/// </summary>
		private bool VerifyCatalog(string data, string digest, string key)
		{
			byte[] message = Encoding.UTF8.GetBytes(data);
			byte[] keyBytes = Encoding.UTF8.GetBytes(key);
			byte[] hash;
			using (HMACSHA256 hmac = new HMACSHA256(keyBytes))
			{
				hash = hmac.ComputeHash(message);
			}

			var computedDigest = BitConverter.ToString(hash).Replace("-", string.Empty);
			// A null digest never matches, since Equals returns false for null.
			if (computedDigest.Equals(digest, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			else
			{
				// Both digests are logged so the mismatch can be seen.
				var parameters = new Dictionary<string, object>();
				parameters.Add("code", "s3_catalog_verification_failed");
				parameters.Add("message", "s3_catalog_verification_failed");
				parameters.Add("digest", digest);
				parameters.Add("computed_digest", computedDigest);
				LogService.Warn(parameters);
				return false;
			}
		}
	}
}
