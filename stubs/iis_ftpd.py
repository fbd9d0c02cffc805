#!/usr/bin/python3
"""Stand-in for the IIS FTP server that hosts VelriLin's files; it is not that server.

pyftpdlib (Debian's python3-pyftpdlib) does the FTP work. This file adds only what the IIS
host does differently: LIST replies in the IIS (DOS) style, and SIZE answered whatever the
transfer type, since FtpWebRequest sends SIZE without TYPE.

Usage: /usr/bin/python3 stubs/iis_ftpd.py ROOT PORT USER PASSWORD
Serves ROOT on 127.0.0.1:PORT to USER with PASSWORD, with full rights.
"""
import os
import stat
import sys
import time

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.filesystems import AbstractedFS
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class IisFS(AbstractedFS):
    def format_list(self, basedir, listing, ignore_err=True):
        """Yields lines such as '12-13-26  03:02PM       <DIR>          docs'."""
        clock = time.gmtime if self.cmd_channel.use_gmt_times else time.localtime
        for name in listing:
            try:
                st = self.lstat(os.path.join(basedir, name))
            except OSError:
                if ignore_err:
                    continue
                raise
            when = time.strftime("%m-%d-%y  %I:%M%p", clock(st.st_mtime))
            size = "      <DIR>         " if stat.S_ISDIR(st.st_mode) else "%20d" % st.st_size
            yield ("%s %s %s\r\n" % (when, size, name)).encode("utf8", self.cmd_channel.unicode_errors)


class IisHandler(FTPHandler):
    abstracted_fs = IisFS

    def ftp_SIZE(self, path):
        current, self._current_type = self._current_type, "i"
        try:
            FTPHandler.ftp_SIZE(self, path)
        finally:
            self._current_type = current


def main():
    root, port, user, password = sys.argv[1:5]
    authorizer = DummyAuthorizer()
    authorizer.add_user(user, password, root, perm="elradfmwMT")
    IisHandler.authorizer = authorizer
    FTPServer(("127.0.0.1", int(port)), IisHandler).serve_forever()


if __name__ == "__main__":
    main()
