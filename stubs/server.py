#!/usr/bin/env python3
# Stand-in for the launcher's update server: builds the files the launcher fetches into stubs/site
# (version.xml, client.zip with the client stand-in and a data file, installer.exe)
# and serves them on 127.0.0.1 with python3's http.server. Needs Mono's mcs.
import argparse, functools, http.server, os, re, subprocess, time, zipfile

here = os.path.dirname(os.path.abspath(__file__))
csproj = open(os.path.join(here, "..", "src", "MineTra", "MineTra.csproj")).read()
parser = argparse.ArgumentParser()
parser.add_argument("--client", default="1.0.0.0", help="the client's version number")
parser.add_argument("--launcher", default=re.search(r"<Version>(.*)</Version>", csproj).group(1), help="the launcher's version number")
parser.add_argument("--port", type=int, default=8734)
parser.add_argument("--pause", type=float, default=0.02, help="seconds to wait after each 64 KiB sent, so that progress can be seen")
args = parser.parse_args()

site = os.path.join(here, "site")
os.makedirs(site, exist_ok=True)

def build(source, version, output):
    info = os.path.join(site, "VersionInfo.cs")
    with open(info, "w") as f:
        f.write('[assembly: System.Reflection.AssemblyVersion("%s")]\n' % version)
    subprocess.run(["mcs", "-target:winexe", "-r:System.Windows.Forms.dll", "-out:" + output, os.path.join(here, source), info], check=True)

build("Client.cs", args.client, os.path.join(site, "MineTraClient.exe"))
build("Installer.cs", args.launcher, os.path.join(site, "installer.exe"))
with zipfile.ZipFile(os.path.join(site, "client.zip"), "w") as archive:
    archive.write(os.path.join(site, "MineTraClient.exe"), "MineTraClient.exe")
    archive.writestr("data/world.txt", "World data of client %s\n" % args.client)
    archive.writestr("data/terrain.bin", os.urandom(4 << 20))

base = "http://127.0.0.1:%d/" % args.port
with open(os.path.join(site, "version.xml"), "w") as f:
    f.write("<version>\n  <launcher><number>%s</number><url>%sinstaller.exe</url></launcher>\n"
            "  <client><number>%s</number><url>%sclient.zip</url></client>\n</version>\n" % (args.launcher, base, args.client, base))

class Handler(http.server.SimpleHTTPRequestHandler):
    def copyfile(self, source, outputfile):
        while chunk := source.read(64 << 10):
            outputfile.write(chunk)
            time.sleep(args.pause)

print("Serving launcher %s, client %s at %sversion.xml" % (args.launcher, args.client, base), flush=True)
http.server.ThreadingHTTPServer(("127.0.0.1", args.port), functools.partial(Handler, directory=site)).serve_forever()
