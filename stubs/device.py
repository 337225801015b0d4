# Stand-in for the device: not the device itself, only enough of its serial protocol to run the program.
"""Opens a pseudo-terminal, links <link> to its slave end and answers like the device:
@ gives the model name, S the serial no, R<No> the value, W<No>,<value> stores it and gives OK,
C and Q get no answer, anything else ?. It holds parameters 1 to 99, each "0" at start.

python3 device.py <link> [model, default A100] [serial no, default 0001]"""
import os
import signal
import sys
import tty


def kotae(line, serialno, parameter):
    if line == "S":
        return serialno
    if line[:1] == "R":
        return parameter.get(line[1:], "?")
    if line[:1] == "W" and "," in line:
        no, atai = line[1:].split(",", 1)
        if no in parameter:
            parameter[no] = atai
            return "OK"
        return "?"
    if line in ("C", "Q"):
        return None
    return "?"


def main():
    link = sys.argv[1]
    model = sys.argv[2] if len(sys.argv) > 2 else "A100"
    serialno = sys.argv[3] if len(sys.argv) > 3 else "0001"
    parameter = {str(no): "0" for no in range(1, 100)}
    master, slave = os.openpty()
    # 端末側は開いたままにして、プログラムが閉じても master が EIO にならないようにする
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    signal.signal(signal.SIGTERM, lambda *args: sys.exit(0))
    buffer = ""
    try:
        while True:
            buffer += os.read(master, 1024).decode("latin-1")
            while True:
                if buffer[:1] == "@":
                    # @ は CR LF を待たずに答える
                    buffer = buffer[1:]
                    os.write(master, (model + "\r\n").encode("latin-1"))
                elif "\r\n" in buffer:
                    line, buffer = buffer.split("\r\n", 1)
                    answer = kotae(line, serialno, parameter) if line else None
                    if answer is not None:
                        os.write(master, (answer + "\r\n").encode("latin-1"))
                else:
                    break
    finally:
        os.remove(link)


main()
