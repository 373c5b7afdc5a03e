#!/usr/bin/env python3
"""Stand-in for Twitter and the tweet suggestion site (www.tweetsuggest.example), which can't be had here.
server.py PORT STATE_FILE answers on 127.0.0.1:PORT the requests sent through it as an HTTP proxy, by path
(whatever the method).
All its state is the JSON file STATE_FILE, read at each request and written after each change."""
import json
import os
import re
import secrets
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, unquote, urlencode, urlsplit
from xml.sax.saxutils import escape

STATE_FILE = sys.argv[2]
EMPTY = '{"categories": [], "tweets": [], "request_tokens": {}, "access_tokens": {}, "statuses": [], "friends": []}'


def element(name, fields):
    return "<%s>%s</%s>" % (name, "".join("<%s>%s</%s>" % (k, escape(str(v)), k) for k, v in fields.items()), name)


def new_token(tokens, **fields):
    token, secret = secrets.token_hex(8), secrets.token_hex(16)
    tokens[token] = dict(secret=secret, **fields)
    return 200, urlencode({"oauth_token": token, "oauth_token_secret": secret})


def answer(state, path, query, form, auth):
    if path in ("/ts/TSAddCategory.php", "/ts/TSAddTweet.php"):
        value = query.get("category" if "Category" in path else "tweet")
        if not value:
            return 400, "empty"
        if "Category" in path:
            state["categories"].append(value)
        else:
            state["tweets"].append({"text": value, "category": ""})
        return 200, "OK"
    if path == "/ts/TSCategories.php":
        return 200, "<Categories>%s</Categories>" % "".join(element("Category", {"Name": c}) for c in state["categories"])
    if path == "/ts/TSTweets.php":
        category = query.get("category", "")
        return 200, "<InternetTweet>%s</InternetTweet>" % "".join(
            element("Tweet", {"Text": t["text"], "Category": category}) for t in state["tweets"] if t["category"] == category)
    if path == "/oauth/authorize":
        request_token = state["request_tokens"].get(query.get("oauth_token"))
        if not request_token:
            return 404, "unknown request token"
        return 200, "<html><body>Your PIN: <b>%s</b></body></html>" % request_token["pin"]
    if path == "/oauth/request_token" and auth.get("oauth_consumer_key"):
        return new_token(state["request_tokens"], pin="%07d" % secrets.randbelow(10 ** 7))
    if path == "/oauth/access_token":
        request_token = state["request_tokens"].get(auth.get("oauth_token"))
        if not request_token or request_token["pin"] != auth.get("oauth_verifier"):
            return 401, "wrong request token or PIN"
        return new_token(state["access_tokens"])
    call = re.fullmatch(r"/(?:statuses/update|friendships/create/([^/]+))\.(json|xml)", path)
    if not call:
        return 404, "not found"
    if auth.get("oauth_token") not in state["access_tokens"]:
        return 401, "unknown access token"
    if call.group(1):
        state["friends"].append(unquote(call.group(1)))
        reply = ("user", {"screen_name": unquote(call.group(1))})
    else:
        state["statuses"].append(form.get("status", ""))
        reply = ("status", {"id": len(state["statuses"]), "text": form.get("status", "")})
    return 200, json.dumps(reply[1]) if call.group(2) == "json" else element(*reply)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode()
        query, form = ({k: v[0] for k, v in parse_qs(s).items()} for s in (url.query, body))
        auth = {k: unquote(v) for k, v in re.findall(r'(\w+)="([^"]*)"', self.headers.get("Authorization", ""))}
        state = json.loads(EMPTY)
        if os.path.exists(STATE_FILE) and os.path.getsize(STATE_FILE):
            with open(STATE_FILE) as f:
                state.update(json.load(f))
        before = json.dumps(state)
        status, text = answer(state, url.path, query, form, auth)
        if json.dumps(state) != before:
            with open(STATE_FILE + ".new", "w") as f:
                json.dump(state, f, indent=1)
            os.replace(STATE_FILE + ".new", STATE_FILE)
        data = text.encode()
        self.send_response(status)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_POST = do_GET


if __name__ == "__main__":
    server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print("listening on port", sys.argv[1], flush=True)
    server.serve_forever()
