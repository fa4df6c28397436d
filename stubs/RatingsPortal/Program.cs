// Stand-in for the ratings portal (http://ratings-portal.example/), which can't be had here. It listens on 127.0.0.1
// and answers the app's requests sent to it as a proxy (http_proxy); it serves the shipped texts beside this file and
// keeps what is posted, a line a post, in its data folder (setting portal_data, default data/ where it runs).
var app=WebApplication.CreateBuilder(args).Build();
string data=app.Configuration["portal_data"] ?? "data";
Directory.CreateDirectory(data);

string Shipped(string file)
{
	return File.ReadAllText(Path.Combine(AppContext.BaseDirectory,file));
}

foreach (string page in new string[]{"rate","postfeedback","postsuggestion","addpurchase"}) {
	app.MapPost("/"+page+".php",async (HttpRequest r) => {
		var form=await r.ReadFormAsync();
		File.AppendAllText(Path.Combine(data,page+".txt"),string.Join("&",form.Select(f => f.Key+"="+Uri.EscapeDataString(f.Value)))+"\n");
		return "OK";
	});
}
app.MapGet("/links.php",() => Shipped("links.txt"));
app.MapGet("/whattosay.php",() => Shipped("whattosay.txt"));

// question;answer1;...;answer5 for the id-th question, or nothing when there is none
app.MapGet("/getquestion.php",(int id) => {
	string[] questions=Shipped("questions.txt").Split('\n',StringSplitOptions.RemoveEmptyEntries);
	return id>=1 && id<=questions.Length ? questions[id-1] : "";
});

app.Run();
