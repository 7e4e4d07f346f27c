# Stand-in for the game server: sends back every byte it gets, so each framed message returns as sent.
# Usage: python3 stubs/echo_server.py PORT (listens on 127.0.0.1).
import socket
import sys
import threading


def echo(conn):
    with conn:
        while data := conn.recv(65536):
            conn.sendall(data)


server = socket.create_server(("127.0.0.1", int(sys.argv[1])))
while True:
    threading.Thread(target=echo, args=(server.accept()[0],), daemon=True).start()
