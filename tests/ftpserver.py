# Loopback FTP server for the tests: pyftpdlib, answering SIZE in ASCII mode too (Mono's
# FtpWebRequest sends SIZE without TYPE I). Usage: ftpserver.py PORT DIR USER PASS
import logging
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
    def ftp_SIZE(self, path):
        self._current_type = 'i'
        return FTPHandler.ftp_SIZE(self, path)


logging.getLogger("pyftpdlib").addHandler(logging.NullHandler())
port, root, user, password = sys.argv[1:5]
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, root, perm='elradfmwMT')
Handler.authorizer = authorizer
FTPServer(('127.0.0.1', int(port)), Handler).serve_forever()
