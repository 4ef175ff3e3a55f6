// Stand-in for the VPN vendor's command-line client (vpncli.exe), for this machine's tests and
// start. It speaks the line protocol that Selmenex.Vpn.Controller's CliOutputParser reads, started
// with "-s", and answers from vpncli.settings beside it: the gateways it knows, the accounts each
// accepts and the addresses it reports once connected. No network connection is made.
using System;
using System.Collections.Generic;
using System.IO;

namespace Selmenex.Stubs.VpnCli
{
  static class Program
  {
    static readonly List<string> gateways = new List<string>();
    static readonly Dictionary<string, string> users = new Dictionary<string, string>();
    static readonly Dictionary<string, string> values = new Dictionary<string, string>();
    static string connectedHost;

    static int Main(string[] args)
    {
      ReadSettings(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vpncli.settings"));
      Console.Out.NewLine = "\n";
      Say("VPN CLI stand-in (version 1.0.0)");
      Say("  >> registered with local VPN subsystem.");

      string line;
      while ((line = Console.ReadLine()) != null)
      {
        line = line.Trim();
        if (line.StartsWith("connect "))
        {
          Connect(line.Substring("connect ".Length).Trim());
        }
        else if (line == "stats")
        {
          if (connectedHost != null)
          {
            // The vendor's client prints a full statistics block; this stub prints only these two
            // lines, taken from the clientAddress and serverAddress settings.
            Say("    Client Address (IPv4): " + values["clientAddress"]);
            Say("    Server Address: " + values["serverAddress"]);
          }
          else
          {
            Say("    Client Address (IPv4): Not Available");
          }
        }
        else if (line == "status")
        {
          Say(connectedHost != null ? "  >> state: Connected" : "  >> state: Disconnected");
        }
        else if (line == "disconnect")
        {
          connectedHost = null;
          Say("  >> state: Disconnecting");
          Say("  >> state: Disconnected");
        }
        else if (line == "quit")
        {
          Say("goodbye...");
          return 0;
        }
        else if (line.Length > 0)
        {
          Say("  >> warning: unknown command [" + line + "]");
        }
      }
      return 0;
    }

    static void Connect(string url)
    {
      string host = url;
      int scheme = host.IndexOf("://");
      if (scheme >= 0) host = host.Substring(scheme + 3);
      int end = host.IndexOfAny(new[] { '/', ':' });
      if (end >= 0) host = host.Substring(0, end);

      Say("  >> contacting host (" + url + ") for login information...");
      // Here a host passes only when vpncli.settings lists it under a gateway key, compared after
      // the scheme, path and port are stripped; the vendor's client instead contacts whatever host
      // it is given.
      if (!gateways.Contains(host))
      {
        Say("  >> error: Cannot connect to this gateway.");
        return;
      }
      Say("  >> Please enter your username and password.");
      string user = Console.ReadLine();
      string password = Console.ReadLine();
      string expected;
      if (user == null || password == null || !users.TryGetValue(user.Trim(), out expected) || expected != password)
      {
        Say("  >> Login failed.");
        return;
      }
      Say("  >> state: Connecting");
      connectedHost = host;
      Say("  >> notice: Connected to " + host + ".");
      Say("  >> state: Connected");
    }

    static void ReadSettings(string path)
    {
      foreach (string raw in File.ReadAllLines(path))
      {
        string line = raw.Trim();
        int eq = line.IndexOf('=');
        if (line.StartsWith("#") || eq < 0) continue;
        string key = line.Substring(0, eq).Trim(), value = line.Substring(eq + 1).Trim();
        if (key == "gateway") gateways.Add(value);
        else if (key.StartsWith("user.")) users[key.Substring("user.".Length)] = value;
        else values[key] = value;
      }
    }

    static void Say(string text)
    {
      Console.WriteLine(text);
      Console.Out.Flush();
    }
  }
}
