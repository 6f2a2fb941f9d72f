# Plain stand-in for the NORVABEX Nesting desktop app, a whole program of its own that is not
# rebuilt here: it only appends the arguments it got to veri/log/nesting.log under its working
# folder, one bracketed line per argument.
import datetime
import os
import sys

os.makedirs(os.path.join("veri", "log"), exist_ok=True)
with open(os.path.join("veri", "log", "nesting.log"), "a", encoding="utf-8") as log:
    log.write("%s masaustu %d arguman\n" % (datetime.datetime.now().isoformat(" ", "seconds"), len(sys.argv) - 1))
    for arguman in sys.argv[1:]:
        log.write("  [%s]\n" % arguman)
