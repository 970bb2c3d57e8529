using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core.Helpers;
namespace Fenvirex.Api.Rest.Core.Messages.Responses
{
	public class ApiResourceResponse<T> : ApiResponseBase
	{
		/// <summary>
		/// Stores a pointer to the client for use by paging calls.
		/// </summary>
		private ApiClient client;

		public string ResourceName { get; set; }
		public string Json { get; set; }
		public dynamic Links { get; set; }
		public dynamic Linked { get; set; }
		public List<T> Resources { get; set; }
		public Paging Paging { get; set; }

		/// <summary>
		/// Resources start empty and are only built for status 200 or 201; other responses keep the
		/// empty list and no Paging.
		/// </summary>
		public ApiResourceResponse(ApiClient client, string resource, HttpResponseMessage response = null, string json = null, List<ApiError> errors = null) : base(response, errors)
		{
			this.client = client;
			Json = json;
			ResourceName = resource;
			Resources = new List<T>();
			if (response != null) 
			{
				Success = response.IsSuccessStatusCode;

				if((int)response.StatusCode == 200 || (int)response.StatusCode == 201)
				{
					BuildResourceObjects();
				}
			}
		}

		/// <summary>
		/// Builds the resource objects from the JSON response.
		/// </summary>
		public void BuildResourceObjects()
		{
			// Build our response into a collection of dictionaries.
			var dictionary = fastJSON.JSON.Parse(Json) as Dictionary<string, dynamic>;
			if(dictionary != null)
			{
				// Dynamically build our response out using the resource name as the key for our list.
				dynamic response = dictionary[ResourceName];
				// A single object under the resource key is wrapped in a one-item list so both
				// shapes are handled the same; anything other than an object or array fails the
				// cast, and a missing key throws.
				List<Dictionary<string, dynamic>> results = response is Dictionary<string, dynamic> ? new List<Dictionary<string, dynamic>>() { (Dictionary<string, dynamic>)response } : ((List<dynamic>)dictionary[ResourceName]).Select(v => (Dictionary<string, dynamic>)v).ToList();
				var responseDictionary = new Dictionary<string, List<Dictionary<string, dynamic>>>();
				
				// Add our main resource first.
				responseDictionary.Add(ResourceName, results);

				// Add our linked resources now.
				if (dictionary.ContainsKey("linked") && dictionary.ContainsKey("links")) 
				{
					// Linked entries are merged only when both "linked" and "links" are present; a
					// linked key equal to the resource name makes Add throw.
					foreach (KeyValuePair<string, List<Dictionary<string, dynamic>>> item in ((Dictionary<string, dynamic>)dictionary["linked"]).ToDictionary(k => k.Key, v => ((List<dynamic>)v.Value).Select(i => (Dictionary<string, dynamic>)i).ToList()))
					{
						responseDictionary.Add(item.Key, item.Value);
					}
				}

				// Convert our dictionaries into dynamics.
				var dynamics = new Dictionary<string, Dictionary<Dictionary<string, dynamic>, dynamic>>();
				foreach (KeyValuePair<string, List<Dictionary<string, dynamic>>> resourceObjects in responseDictionary)
				{
					// Each parsed dictionary keys its own dynamic, so the raw "links" entry can
					// still be read after conversion.
					var converted = resourceObjects.Value.ToDictionary(resourceObject => resourceObject, resourceObject => DynamicHelpers.ToDynamic(resourceObject));
					dynamics.Add(resourceObjects.Key, converted);
				}

				// Next see if we have any links associated to our dictionaries.
				if (dictionary.ContainsKey("linked") && dictionary.ContainsKey("links")) 
				{
					Dictionary<string, Dictionary<string, dynamic>> linkDefinitions = ((Dictionary<string, dynamic>)dictionary["links"]).ToDictionary (k => k.Key, v => (Dictionary<string, dynamic>)v.Value);

					// Loop our dynamics.
					foreach (KeyValuePair<string, Dictionary<Dictionary<string, dynamic>, dynamic>> resourceDynamics in dynamics) 
					{
						// Loop our resource objects inside each dynamic in search of our links.
						foreach (KeyValuePair<Dictionary<string, dynamic>, dynamic> resourceObject in resourceDynamics.Value) 
						{
							// Check for any links entries.
							if (resourceObject.Key.ContainsKey ("links")) 
							{
								dynamic links = resourceObject.Key ["links"];
								if (links != null) 
								{
									// Loop our links.
									foreach (var link in links) 
									{
										// Retrieve the details of the link in question.
										if (linkDefinitions != null) 
										{
											// Find the resource type that the link refers to.
											string linkType = linkDefinitions[resourceDynamics.Key + "." + link.Key]["type"] as string;

											// A link to a type not present in this response is
											// still added, with null, so the member always exists.
											if (dynamics.ContainsKey(linkType)) 
											{
												// Check to see if we've got a single value or an array.
												string linkVal = link.Value as string;
												if (linkVal != null) 
												{
													// Get our link details - the Value is the id to search in the detail collection against.
													var linkedObject = dynamics[linkType].SingleOrDefault(r => r.Value.id.ToString() == linkVal).Value;

													// If we found our link...
													if (linkedObject != null) 
													{
														// Add our detail.
														((IDictionary<string, object>)resourceObject.Value).Add(link.Key, linkedObject);
													}
													else 
													{
														// Add a blank entry.
														((IDictionary<string, object>)resourceObject.Value).Add(link.Key, null);
													}
												} 
												else 
												{
													List<object> linkVals = link.Value as List<object>;

													if (linkVals != null) 
													{
														// Ids in the list are compared by Contains, so only
														// string entries can match; the result is never
														// null, at worst an empty list.
														var value = dynamics[linkType].Where(r => linkVals.Contains(r.Value.id.ToString())).Select(r => r.Value).ToList();

														if (value != null) 
														{
															// Add our detail.
															((IDictionary<string, object>)resourceObject.Value).Add(link.Key, value);
														} 
														else 
														{
															// Add a blank entry.
															((IDictionary<string, object>)resourceObject.Value).Add(link.Key, null); 
														}  
													}
													else
													{
														// Add a blank entry.
														((IDictionary<string, object>)resourceObject.Value).Add(link.Key, null);
													} 
												}
											} 
											else 
											{
												// Add a blank entry.
												((IDictionary<string, object>)resourceObject.Value).Add(link.Key, null);
											} 
										}  
									}
								} 
							}
						}
					}
				}

				// Set our list of resource objects.
				Resources = dynamics[ResourceName].Values.ToList() as List<T>;

				// Check for paging data.
				if (dictionary.ContainsKey ("meta")) 
				{
					var meta = dictionary ["meta"] as Dictionary<string, dynamic>;
					if (meta != null && meta.ContainsKey ("paging")) 
					{
						var paging = meta ["paging"] as Dictionary<string, dynamic>;
						if (paging != null && paging.ContainsKey (ResourceName)) 
						{
							var details = paging [ResourceName] as Dictionary<string, dynamic>;
							if (details != null)
							{
								dynamic pagingJson = DynamicHelpers.ToDynamic (details);
								// Numeric fields are cast to int; prevPage and nextPage are passed
								// through as read and may be null on the first or last page.
								this.Paging = new Paging((int)pagingJson.recordCount, (int)pagingJson.pageCount, (int)pagingJson.page, (int)pagingJson.pageSize, pagingJson.prevPage, pagingJson.nextPage);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the next page of resource data.
		/// </summary>
		public async Task<ApiResourceResponse<T>> GetNextPage() 
		{
			if (Paging != null) 
			{
				// Paging is only set when the reply carried "meta.paging" for this resource, so
				// this returns null otherwise.
				return await client.GetByUrl<T>(Paging.NextPageUri, ResourceName);
			}

			return null;
		}

		/// <summary>
		/// Gets the previous page of resource data.
		/// </summary>
		public async Task<ApiResourceResponse<T>> GetPreviousPage() 
		{
			if (Paging != null) 
			{
				// Uses the same client and resource name so the page is parsed the same way as
				// this one.
				return await client.GetByUrl<T>(Paging.PreviousPageUri, ResourceName);
			}

			return null;
		}
	}
}
