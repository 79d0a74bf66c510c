// Stand-in of the dms web service for the AroundMe app: answers the dmsXiPhone* calls from data.xml and serves blank PNGs.
using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;

// Options: --urls http://127.0.0.1:PORT, --delay MS (before every answer), --data PATH (default: data.xml beside the program).
var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5099");
var app = builder.Build();
int delay = int.Parse(app.Configuration["delay"] ?? "0");
string dataPath = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.xml");
XNamespace ns = "http://webservices.provider.example/dmsWebservices", none = XNamespace.None;

app.Use(async (ctx, next) =>
{
	Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Host}{ctx.Request.Path}{ctx.Request.QueryString}");
	if (delay > 0)
		await Task.Delay(delay, ctx.RequestAborted);
	await next();
});

app.MapGet("/V4/AppsWebservices.asmx/{method}", (string method, HttpRequest req) =>
{
	var data = XElement.Load(dataPath);
	bool Sel(XElement row, string key) =>
		!req.Query.ContainsKey(key) || req.Query[key] == "all" || req.Query[key].ToString().Split(',').Contains(V(row, "Id"));
	DateTime? After(string key) =>
		DateTime.TryParse(req.Query[key], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var d) ? d : null;
	bool Newer(XElement row, string field, DateTime? after) => after == null || Date(V(row, field)) > after;
	XElement Item(XNamespace n, string name, XElement row, string fields) =>
		new(n + name, fields.Split(' ').Select(f => new XElement(n + f, V(row, f))));
	XElement Nest(XNamespace n, string name, string idName, XElement row, string listName, IEnumerable<object> kids) =>
		new(n + name, new XElement(n + idName, V(row, "Id")), new XElement(n + listName, kids));
	IEnumerable<XElement> Ints(XElement row, string field) =>
		V(row, field).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => new XElement(ns + "int", s));
	var entries = data.Elements("Entry").Where(e => Newer(e, "LastUpdate", After("UpdatedAfter")));
	var events = data.Elements("Event").Where(e => Newer(e, "LastUpdate", After("UpdatedAfter")));
	var deleted = data.Elements("Deleted").Where(d => Newer(d, "Date", After("DeletedAfter")));

	var (n, item, items) = method switch
	{
		"dmsXiPhoneGetAppConfig" => (ns, null, null),
		"dmsXiPhoneGetEntryIds" => (ns, "dmsXAppBasicEntry", entries.Select(e => Item(ns, "dmsXAppBasicEntry", e, "Id"))),
		"dmsXiPhoneGetEventIds" => (ns, "dmsXAppBasicEvent", events.Select(e => Item(ns, "dmsXAppBasicEvent", e, "Id"))),
		"dmsXiPhoneGetAreas" => (ns, "dmsXAppArea", data.Elements("Area").Select(a => Item(ns, "dmsXAppArea", a, "ID Name Priority"))),
		"dmsXiPhoneGetTowns" => (ns, "dmsXAppTown", data.Elements("Town").Select(t => Item(ns, "dmsXAppTown", t, "ID Name Longitude Latitude"))),
		"dmsXiPhoneGetFilters" => (ns, "dmsXAppFilter", data.Elements("Filter").Select(f => Item(ns, "dmsXAppFilter", f, "ID Name Priority"))),
		"dmsXiPhoneGetFilterSubs" => (ns, "dmsXAppFilterSub",
			data.Elements("FilterSub").Select(f => Item(ns, "dmsXAppFilterSub", f, "ID Name FilterID Priority PinURL BlobURL"))),
		"dmsXiPhoneGetEntries" => (none, "dmsXAppFullEntry", entries.Where(e => Sel(e, "IDs")).Select(e =>
			Item(none, "dmsXAppFullEntry", e, "Id Name Longitude Latitude LastUpdate ShortNotes Details BookURL WebURL Phone"))),
		"dmsXiPhoneGetHomeSliders" => (none, "dmsXAppHomeSlider", data.Elements("Slider").Select(s => Item(none, "dmsXAppHomeSlider", s,
			"Id SliderTitle Priority URL Type AboutURL AboutImageURL AboutText ImageLastUpdate Miles ShowStats ExtraText LocationID SubFilterIDs"))),
		"dmsXiPhoneGetEntryFilterSubs" => (ns, "dmsXAppEntryFilterSubs", entries.Where(e => Sel(e, "EntryIDs")).Select(e =>
			Nest(ns, "dmsXAppEntryFilterSubs", "EntryId", e, "FilterSubIds", Ints(e, "Subs")))),
		"dmsXiPhoneGetAreaEntries" => (ns, "dmsXAppEntryAreas", entries.Where(e => Sel(e, "IDs")).Select(e =>
			Nest(ns, "dmsXAppEntryAreas", "EntryId", e, "AreaIds", Ints(e, "Areas")))),
		"dmsXiPhoneGetEntryImages" => (ns, "dmsXAppEntryImages", entries.Where(e => Sel(e, "EntryIDs")).Select(e =>
			Nest(ns, "dmsXAppEntryImages", "EntryId", e, "Images", e.Elements("Image").Select(i => Item(ns, "dmsXAppEntryImage", i, "URL Priority FileType"))))),
		"dmsXiPhoneGetDeletedEntries" => (ns, "dmsXAppDeletedEntry",
			deleted.Where(d => V(d, "Kind") == "Entry").Select(d => Item(ns, "dmsXAppDeletedEntry", d, "Id"))),
		"dmsXiPhoneGetEvents" => (ns, "dmsXAppFullEvent", events.Where(e => Sel(e, "IDs")).Select(e =>
			Item(ns, "dmsXAppFullEvent", e, "Id Name LastUpdate ShortNotes BookURL WebURL Phone Email EntryID"))),
		"dmsXiPhoneGetEventDates" => (ns, "dmsXAppEventDates", data.Elements("Event").Where(e => Sel(e, "EventIDs")).Select(e =>
			Nest(ns, "dmsXAppEventDates", "EventId", e, "EventDates", e.Elements("Date").Select(d => new XElement(ns + "dmsXAppEventDate",
				new XElement(ns + "EventStart", Day(d, "Start")), new XElement(ns + "EventEnd", Day(d, "End")), new XElement(ns + "EventTimes", V(d, "Times"))))))),
		"dmsXiPhoneGetEventFilterSubs" => (ns, "dmsXAppEventFilterSubs", data.Elements("Event").Where(e => Sel(e, "EventIDs")).Select(e =>
			Nest(ns, "dmsXAppEventFilterSubs", "EventId", e, "FilterSubIds", Ints(e, "Subs")))),
		"dmsXiPhoneGetEventDetails" => (none, "dmsXAppEventDetails", data.Elements("Event").Where(e => Sel(e, "EventIDs")).Select(e =>
			Nest(none, "dmsXAppEventDetails", "EventId", e, "Details",
				e.Elements("Detail").Select(d => Item(none, "dmsXAppEventDetail", d, "Priority SectionID SectionName SectionDetail"))))),
		"dmsXiPhoneGetDeletedEvents" => (ns, "dmsXAppDeletedEvent",
			deleted.Where(d => V(d, "Kind") == "Event").Select(d => Item(ns, "dmsXAppDeletedEvent", d, "Id"))),
		_ => (none, "", null)
	};
	if (item == "")
		return Results.NotFound();
	var config = data.Element("Config");
	var body = item == null
		? new XElement(ns + "dmsXAppConfig", config.Attributes().Select(a => new XElement(ns + a.Name.LocalName, a.Value)))
		: new XElement(n + ("ArrayOf" + item), new XElement(n + "ListOf", items));
	return Results.Text(body.ToString(), "text/xml; charset=utf-8");
});

// Media: any .png the data names, under the path of MediaURL (images of entries: ImageURL).
app.MapGet("/{**path}", (string path) =>
{
	var data = XElement.Load(dataPath);
	var config = data.Element("Config");
	bool known = data.Descendants().Attributes().Where(a => a.Name.LocalName.EndsWith("URL") && a.Value.EndsWith(".png")).Any(a =>
		new Uri(V(config, a.Parent.Name == "Image" ? "ImageURL" : "MediaURL") + a.Value).AbsolutePath == "/" + path);
	return known ? Results.File(Png(32, 32), "image/png") : Results.NotFound();
});

app.Run();

static string V(XElement row, string field) => (string)row.Attribute(field) ?? (string)row.Element(field) ?? "";

static DateTime Date(string s) =>
	DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

// An event date: the day of the request plus Day days, at the row's time.
static string Day(XElement date, string time) =>
	DateTime.Today.AddDays(int.Parse(V(date, "Day"))).Add(TimeSpan.Parse(V(date, time))).ToString("yyyy-MM-ddTHH:mm:ss");

// A blank white greyscale PNG of the given size.
static byte[] Png(int width, int height)
{
	var png = new MemoryStream();
	png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
	void Chunk(string type, byte[] body)
	{
		var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
		uint crc = 0xFFFFFFFF;
		foreach (byte b in typed)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++)
				crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
		}
		png.Write(BigEndian((uint)body.Length));
		png.Write(typed);
		png.Write(BigEndian(~crc));
	}
	Chunk("IHDR", [.. BigEndian((uint)width), .. BigEndian((uint)height), 8, 0, 0, 0, 0]);
	var rows = new byte[(width + 1) * height];
	for (int i = 0; i < rows.Length; i++)
		rows[i] = (byte)(i % (width + 1) == 0 ? 0 : 255);
	var packed = new MemoryStream();
	using (var z = new ZLibStream(packed, CompressionLevel.Optimal))
		z.Write(rows);
	Chunk("IDAT", packed.ToArray());
	Chunk("IEND", []);
	return png.ToArray();
}

static byte[] BigEndian(uint value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];
