// Stand-in for the radar website: serves GET /radar/{file} from a folder, on 127.0.0.1 only.
// The app's URLs stay as they are; it reaches this server as its HTTP proxy (http_proxy), and the
// proxy's requests (GET http://www.bom.gov.au/radar/IDR714.gif) arrive here on path /radar/IDR714.gif.
// Usage: RadarServer FOLDER PORT
var folder = Path.GetFullPath(args[0]);
var app = WebApplication.Create();
app.MapGet("/radar/{file}", (string file) =>
{
    var path = Path.Combine(folder, Path.GetFileName(file));
    return File.Exists(path) ? Results.Bytes(File.ReadAllBytes(path), "image/gif") : Results.NotFound();
});
app.Run("http://127.0.0.1:" + args[1]);
