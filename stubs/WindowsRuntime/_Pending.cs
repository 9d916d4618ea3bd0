namespace Windows.Networking.Sockets { }
