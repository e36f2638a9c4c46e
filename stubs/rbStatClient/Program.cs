// Stand-in for rbStatClient.exe, which is not to be had: rbStatClient.exe -file=PATH -server=URL posts
// the JSON file to the statistics server and deletes the file once the server took it; otherwise the
// file stays for the next synchronize.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

string Argument(string name) => args.First(a => a.StartsWith(name)).Substring(name.Length);
var file = Argument("-file=");
using var client = new HttpClient();
var response = await client.PostAsync(Argument("-server="), new StringContent(File.ReadAllText(file), Encoding.UTF8, "application/json"));
Console.WriteLine($"[rbStatClient] {file}: {(int)response.StatusCode}");
if (response.IsSuccessStatusCode)
    File.Delete(file);
