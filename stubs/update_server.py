#!/usr/bin/env python3
"""Stand-in for the MiveZo update server, which is outside the project.

Usage: update_server.py PORT FOLDER
Serves FOLDER on 127.0.0.1:PORT. FOLDER/products.xml lists the products as Product[] XML.
A POST answers that list, only the product whose Id is the posted productId when one is
given, with each PackageSize set to the real size of its package file. A GET of
/<PackageName> sends that file and honours a "Range: bytes=N-" header.
"""
import os
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote

FOLDER = sys.argv[2] if len(sys.argv) > 2 else "."


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        product_id = parse_qs(body).get("productId", [""])[0]
        root = ET.parse(os.path.join(FOLDER, "products.xml")).getroot()
        for product in list(root):
            if product_id and product.findtext("Id") != product_id:
                root.remove(product)
                continue
            size = product.find("PackageSize")
            if size is None:
                size = ET.SubElement(product, "PackageSize")
            size.text = str(os.path.getsize(os.path.join(FOLDER, product.findtext("PackageName"))))
        self.answer(200, ET.tostring(root, encoding="utf-8"), "text/xml; charset=utf-8")

    def do_GET(self):
        path = os.path.join(FOLDER, os.path.basename(unquote(self.path)))
        if not os.path.isfile(path):
            return self.answer(404, b"not found", "text/plain")
        with open(path, "rb") as package:
            data = package.read()
        ranges = self.headers.get("Range", "")
        if not ranges.startswith("bytes="):
            return self.answer(200, data, "application/octet-stream")
        start = int(ranges[6:].split("-")[0])
        if start >= len(data):
            return self.answer(416, b"", "application/octet-stream")
        self.answer(206, data[start:], "application/octet-stream",
                    {"Content-Range": "bytes %d-%d/%d" % (start, len(data) - 1, len(data))})

    def answer(self, status, data, content_type, headers=None):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
