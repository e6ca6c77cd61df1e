-- Local XMPP server for development and tests (Prosody 0.12), started by stubs/start.sh.
-- Data, log and PID go to the folder named by CYVATIA_PROSODY_DATA (start.sh makes a temporary one).
local data = ENV_CYVATIA_PROSODY_DATA or "/tmp/cyvatia-prosody"

run_as_root = true
data_path = data
pidfile = data .. "/prosody.pid"
log = { info = data .. "/prosody.log" }
certificates = data

interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
c2s_interfaces = { "127.0.0.1" }
s2s_ports = { }
http_ports = { }
https_ports = { }

-- No "tls": STARTTLS is not offered (a self-signed certificate cannot pass the client's checks), so log in in plain text.
modules_enabled = { "disco"; "roster"; "saslauth"; "ping"; "posix" }
modules_disabled = { "s2s" }
c2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = "internal_hashed"

VirtualHost "localhost"

Component "conference.localhost" "muc"
	muc_room_locking = false
	muc_room_default_persistent = true
	muc_room_default_public = true
	-- No room history: the client loads chat, alerts and responses through the API and takes every room message as live.
	muc_room_default_history_length = 0
