/*
 * Tests insert, update and delete endpoints against a local TestService, plus XML reading and
 * inserting. Endpoints builds the read, insert, update and delete members, and Values pairs the
 * connection's available columns with test values. The column mapping decides which values are
 * sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using MFiles.Extensibility.ExternalObjectTypes;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fenleno.RestObjectTypeConnector.Tests
{
	public class WriteTests
	{
		/// <summary>
		/// The insert endpoint takes the new id from its reply using $.id.
		/// </summary>
		private static string Endpoints(string url) => Connector.Read(url) + $$"""
			, "ColumnDefinitions": [ { "Name": "id", "Type": "string" }, { "Name": "name", "Type": "string" }, { "Name": "note", "Type": "string" } ],
			"InsertEndpoint": { "CanCreate": true, "Settings": { "Url": "{{url}}", "CanReturnIdOnInsert": true, "DataTransformation": true, "DataTransformationExpression": "$.id" } },
			"UpdateEndpoint": { "CanUpdate": true, "Settings": { "Url": "{{url}}" } },
			"DeleteEndpoint": { "CanDelete": true, "Settings": { "Url": "{{url}}" } }
			""";

		/// <summary>
		/// Zip pairs values with columns in order and stops at the shorter list, so passing two
		/// values drops the note column.
		/// </summary>
		private static List<ColumnValue> Values(IExternalObjectTypeConnection connection, params string[] values) =>
			connection.GetAvailableColumns().Zip(values, (c, v) => new ColumnValue { Definition = c, Value = v }).ToList();

		[Fact]
		public void InsertSendsTheInsertColumnsAndReturnsTheId()
		{
			// The handler echoes the posted body with id 7 added.
			var held = new List<JObject>();
			using var service = new TestService((request, response) =>
			{
				var item = JObject.Parse(request.Body);
				item["id"] = "7";
				held.Add(item);
				return item.ToString();
			});
			var connection = new Connector().Open(Endpoints(service.Url + "/items"));

			var id = connection.InsertItem(Values(connection, "", "Gamma", "not mapped"), "Gamma");

			Assert.Equal("7", id);
			// Only name is sent: id is the ID mapping, and note has no mapping.
			Assert.Equal("""{"name":"Gamma","id":"7"}""", Assert.Single(held).ToString(Newtonsoft.Json.Formatting.None));
			Assert.Equal("POST /items", $"{service.Requests[0].Method} {service.Requests[0].Path}");
		}

		[Fact]
		public void UpdateAndDeleteGoToTheUrlWithTheId()
		{
			using var service = new TestService((request, response) => "");
			// Members are merged over Endpoints, so CanUpdate and CanDelete stay while the URLs
			// change. The kept trailing slash gives /items/7.
			var connection = new Connector().Open(Endpoints(service.Url + "/items"), $$"""
				"AdvancedSettings": { "UrlRemoveTrailingSlash": false },
				"UpdateEndpoint": { "Settings": { "Url": "{{service.Url}}/items/", "Headers": [ { "Name": "Content-Type", "Value": "application/merge-patch+json" } ] } },
				"DeleteEndpoint": { "Settings": { "Url": "{{service.Url}}/items/" } }
				""");

			connection.UpdateItem("7", Values(connection, "7", "Delta", "not mapped"), new List<ColumnValue>());
			connection.DeleteItem(new ColumnValue { Value = "7" });

			// The update sends only the mapped name column, and the delete has an empty body.
			Assert.Equal(new[] { "PUT /items/7 {\"name\":\"Delta\"}", "DELETE /items/7 " },
				service.Requests.Select(r => $"{r.Method} {r.Path} {r.Body}"));
			Assert.Equal("application/merge-patch+json", service.Requests[0].Headers["Content-Type"]);
		}

		[Fact]
		public void UnsuccessfulStatusFailsAWriteWithTheStatus()
		{
			using var service = new TestService((request, response) =>
			{
				response.StatusCode = 404;
				return "";
			});
			var connection = new Connector().Open(Endpoints(service.Url + "/items"));

			// Writes raise HttpRequestException with the status in the message, while reads raise
			// FetchingResourcesException.
			var error = Assert.Throws<HttpRequestException>(() => connection.DeleteItem(new ColumnValue { Value = "7" }));
			Assert.Contains("404", error.Message);
		}

		[Fact]
		public void XmlReadsItemsByXPathAndInsertsUnderTheRootNode()
		{
			// GET returns the list, and any other method returns the created project.
			using var service = new TestService((request, response) => request.Method == "GET"
				? "<result><count>2</count><items><project><id>1</id><name>Alpha</name></project><project><id>2</id><name>Beta</name></project></items></result>"
				: "<project><id>9</id></project>");
			var connection = new Connector().Open(Endpoints(service.Url + "/items"), """
				"DataFormat": "Xml", "XmlFormatSettings": { "InsertRootNode": "project" },
				"ReadEndpoint": { "Settings": { "DataTransformation": true, "DataTransformationExpression": "/result/items/project" } },
				"InsertEndpoint": { "Settings": { "DataTransformationExpression": "/project/id" } }
				""");

			var items = connection.GetItems().ToList();
			var id = connection.InsertItem(Values(connection, "", "Gamma"), "Gamma");

			Assert.Equal(new[] { "1 Alpha", "2 Beta" }, items.Select(i => $"{i.Values[0]} {i.Values[1]}"));
			Assert.Equal("9", id);
			// The inserted body's root is the InsertRootNode, with the name column as a child
			// element.
			Assert.Equal("Gamma", XElement.Parse(service.Requests[1].Body).Element("name")?.Value);
			Assert.Equal("project", XElement.Parse(service.Requests[1].Body).Name.LocalName);
		}
	}
}
