// Stand-in for the cloud providers' servers and sign-in services, written for Jalveren: the
// modules in `providers` below (Google: OAuth, Drive v3, Gmail v1, Photos Library v1; Microsoft:
// identity platform, Graph's OneDrive; Dropbox: OAuth, API v2; Amazon S3). They cannot be reached
// from here, so the app keeps its real endpoints and is run with HTTPS_PROXY pointing at this
// program and SSL_CERT_FILE at its CA certificate. It answers CONNECT, ends TLS with a certificate
// for the asked host signed by its own CA (made at the first start with openssl), and routes each
// request by host. Every account is a folder on disk (common.js): <root>/<provider>/<account>/...;
// listings, sizes, downloads, deletes and uploads are real reads and writes there.
//
//   node stubs/cloud-host/main.js
//
// Settings (environment): JALVEREN_CLOUD_ROOT (the store, default
// $XDG_DATA_HOME/jalveren-cloud), JALVEREN_CLOUD_PORT (the proxy's port on 127.0.0.1, default a
// free one), JALVEREN_S3_KEYS (the S3 key pairs taken, see s3.js). The first line printed names
// the proxy and the CA certificate.
'use strict';

const fs = require('fs');
const tls = require('tls');
const http = require('http');
const path = require('path');
const { execFileSync } = require('child_process');
const common = require('./common');

const providers = [require('./google'), require('./gmail'), require('./photos'), require('./microsoft'), require('./dropbox'), require('./s3')];

// ---- the CA and a certificate per host --------------------------------------------------------

const caDir = path.join(common.stateDir, 'ca');
const caKey = path.join(caDir, 'ca.key');
const caCert = path.join(caDir, 'ca.pem');
const hostKey = path.join(caDir, 'host.key');
const openssl = (...args) => execFileSync('openssl', args, { stdio: ['ignore', 'pipe', 'pipe'] });

if (!fs.existsSync(caCert)) {
    fs.mkdirSync(caDir, { recursive: true });
    openssl('req', '-x509', '-new', '-nodes', '-newkey', 'rsa:2048', '-keyout', caKey, '-out', caCert, '-days', '3650',
        '-subj', '/CN=Jalveren cloud stand-in CA', '-addext', 'basicConstraints=critical,CA:TRUE',
        '-addext', 'keyUsage=critical,keyCertSign,cRLSign');
    openssl('genrsa', '-out', hostKey, '2048');
}

const contexts = new Map();
function contextFor(host) {
    if (!contexts.has(host)) {
        const cert = path.join(caDir, `${host}.pem`);
        if (!fs.existsSync(cert)) {
            openssl('req', '-x509', '-new', '-key', hostKey, '-CA', caCert, '-CAkey', caKey, '-subj', `/CN=${host}`,
                '-addext', `subjectAltName=DNS:${host}`, '-addext', 'basicConstraints=CA:FALSE',
                '-addext', 'extendedKeyUsage=serverAuth', '-days', '825', '-out', cert);
        }
        contexts.set(host, tls.createSecureContext({ key: fs.readFileSync(hostKey), cert: fs.readFileSync(cert) }));
    }
    return contexts.get(host);
}

// ---- requests: routed by host -----------------------------------------------------------------

const api = http.createServer(async (req, res) => {
    const host = (req.headers.host || '').replace(/:\d+$/, '');
    const url = new URL(req.url, `https://${host}`);
    res.on('finish', () => process.stdout.write(`${req.method} ${host}${url.pathname} ${res.statusCode}\n`));
    const provider = providers.find((p) => p.hosts.test(host));
    try {
        if (!provider || (await provider.handle(req, res, url, host)) === false) {
            common.json(res, 404, { error: { code: 404, message: `Not found: ${req.method} ${host}${url.pathname}` } });
        }
    } catch (error) {
        process.stderr.write(`${error.stack}\n`);
        if (!res.headersSent) common.json(res, 500, { error: { code: 500, message: error.message } });
        else res.destroy();
    }
});

// ---- the proxy: CONNECT host:443, then TLS as that host ---------------------------------------

const proxy = http.createServer((req, res) => {
    res.writeHead(501, { 'Content-Type': 'text/plain' });
    res.end('Only CONNECT is served: ask for https addresses through this proxy.\n');
});
proxy.on('connect', (req, socket, head) => {
    const host = req.url.replace(/:\d+$/, '');
    socket.on('error', () => socket.destroy());
    let secureContext;
    try {
        secureContext = contextFor(host);
    } catch (error) {
        socket.end('HTTP/1.1 502 Bad Gateway\r\n\r\n');
        return;
    }
    socket.write('HTTP/1.1 200 Connection Established\r\n\r\n');
    if (head.length) socket.unshift(head);
    const secure = new tls.TLSSocket(socket, { isServer: true, secureContext });
    secure.on('error', () => secure.destroy());
    api.emit('connection', secure);
});

proxy.listen(Number(process.env.JALVEREN_CLOUD_PORT || 0), '127.0.0.1', () => {
    process.stdout.write(`cloud-host: proxy http://127.0.0.1:${proxy.address().port} CA ${caCert} store ${common.root}\n`);
});
