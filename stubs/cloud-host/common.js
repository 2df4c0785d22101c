// Shared parts of the cloud providers' stand-in (main.js): the store (one folder per account),
// signed tokens, the consent page, request bodies and answers.
'use strict';

const fs = require('fs');
const os = require('os');
const path = require('path');
const zlib = require('zlib');
const crypto = require('crypto');

const root = path.resolve(process.env.JALVEREN_CLOUD_ROOT
    || path.join(process.env.XDG_DATA_HOME || path.join(os.homedir(), '.local', 'share'), 'jalveren-cloud'));
const stateDir = path.join(root, '.state');
fs.mkdirSync(stateDir, { recursive: true });

// Tokens and codes are signed with a key kept in the store, so they outlive a restart of the stand-in.
const keyFile = path.join(stateDir, 'token.key');
if (!fs.existsSync(keyFile)) fs.writeFileSync(keyFile, crypto.randomBytes(32));
const key = fs.readFileSync(keyFile);

const b64url = (buffer) => Buffer.from(buffer).toString('base64url');
const sign = (text) => crypto.createHmac('sha256', key).update(text).digest('base64url');

/** A token of the given kind (access, refresh, code...) for the account, valid for ttl seconds. */
function issue(provider, kind, account, ttl, extra = {}) {
    const body = b64url(JSON.stringify({ ...extra, p: provider, k: kind, a: account, e: Date.now() + ttl * 1000, n: crypto.randomBytes(6).toString('hex') }));
    return `${body}.${sign(body)}`;
}

/** The token's claims when it is one of ours, of that provider and kind, and not expired; else null. */
function read(token, provider, kind) {
    const [body, mac] = String(token || '').split('.');
    if (!body || !mac || sign(body) !== mac) return null;
    const claims = JSON.parse(Buffer.from(body, 'base64url').toString());
    return claims.p === provider && claims.k === kind && claims.e > Date.now() ? claims : null;
}

/** The account a request's bearer access token names, or null. */
function bearer(req, provider) {
    const match = /^Bearer\s+(.+)$/i.exec(req.headers.authorization || '');
    const claims = match && read(match[1], provider, 'access');
    return claims && fs.existsSync(accountDir(provider, claims.a)) ? claims.a : null;
}

const types = { '.txt': 'text/plain', '.pdf': 'application/pdf', '.jpg': 'image/jpeg', '.jpeg': 'image/jpeg', '.png': 'image/png',
    '.gif': 'image/gif', '.heic': 'image/heic', '.mp3': 'audio/mpeg', '.mp4': 'video/mp4', '.mov': 'video/quicktime',
    '.zip': 'application/zip', '.json': 'application/json' };
/** A file's MIME type by its extension. */
const mimeType = (name) => types[path.extname(name).toLowerCase()] || 'application/octet-stream';

const accountDir = (provider, account) => path.join(root, provider, account);

/** The accounts of a provider: the folders under <root>/<provider>. */
function accounts(provider) {
    const dir = path.join(root, provider);
    return fs.existsSync(dir) ? fs.readdirSync(dir, { withFileTypes: true }).filter((e) => e.isDirectory()).map((e) => e.name) : [];
}

/**
 * The sign-in page: one "Allow" link per account and a "Deny" link. Each is the page's own address
 * with account= and consent= added; the provider's module answers those.
 */
function consentPage(req, res, provider, heading) {
    const self = `https://${req.headers.host}${req.url}`;
    const link = (query, label) => `<li><a href="${escape(self + (self.includes('?') ? '&' : '?') + query)}">${escape(label)}</a></li>`;
    const items = accounts(provider).map((a) => link(`account=${encodeURIComponent(a)}&consent=allow`, `Allow as ${a}`));
    html(res, 200, `<h1>${escape(heading)}</h1><ul>${items.join('')}${link('consent=deny', 'Deny')}</ul>`);
}

const escape = (text) => String(text).replace(/[&<>"]/g, (c) => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' }[c]));

function body(req) {
    return new Promise((resolve, reject) => {
        const chunks = [];
        req.on('data', (chunk) => chunks.push(chunk));
        // Google's client libraries send their JSON bodies gzipped.
        req.on('end', () => resolve(/gzip/i.test(req.headers['content-encoding'] || '') ? zlib.gunzipSync(Buffer.concat(chunks)) : Buffer.concat(chunks)));
        req.on('error', reject);
    });
}

async function form(req) {
    return Object.fromEntries(new URLSearchParams((await body(req)).toString()));
}

function json(res, status, value, headers = {}) {
    const text = JSON.stringify(value);
    res.writeHead(status, { 'Content-Type': 'application/json; charset=utf-8', 'Content-Length': Buffer.byteLength(text), ...headers });
    res.end(text);
}

function html(res, status, content) {
    const text = `<!doctype html><html><body>${content}</body></html>`;
    res.writeHead(status, { 'Content-Type': 'text/html; charset=utf-8', 'Content-Length': Buffer.byteLength(text) });
    res.end(text);
}

function redirect(res, location) {
    res.writeHead(302, { Location: location, 'Content-Length': 0 });
    res.end();
}

/** The file's bytes, or the part a Range header asks for (206). */
function sendFile(req, res, file, type = 'application/octet-stream') {
    const size = fs.statSync(file).size;
    const range = /^bytes=(\d+)-(\d*)$/.exec(req.headers.range || '');
    if (!range || size === 0) {
        res.writeHead(200, { 'Content-Type': type, 'Content-Length': size });
        fs.createReadStream(file).pipe(res);
        return;
    }
    const start = Number(range[1]);
    const end = Math.min(range[2] === '' ? size - 1 : Number(range[2]), size - 1);
    if (start > end) {
        res.writeHead(416, { 'Content-Range': `bytes */${size}`, 'Content-Length': 0 });
        res.end();
        return;
    }
    res.writeHead(206, { 'Content-Type': type, 'Content-Length': end - start + 1, 'Content-Range': `bytes ${start}-${end}/${size}` });
    fs.createReadStream(file, { start, end }).pipe(res);
}

/** One page of a list: pageSize items (fallback when not given, at most max) from the offset a pageToken names. */
function page(items, pageSize, pageToken, fallback, max) {
    const size = Math.min(Number(pageSize) || fallback, max);
    const start = Number(pageToken || 0);
    return { items: items.slice(start, start + size), next: start + size < items.length ? String(start + size) : undefined };
}

/**
 * An item's id from its path in a drive (base64url-encoded behind an "i"; the drive's root is
 * "i"), and the path back from an id ("root" included), or null for an id that is none.
 */
const idOf = (rel) => 'i' + Buffer.from(rel).toString('base64url');
const relOf = (id) => (id === 'root' ? '' : /^i[\w-]*$/.test(id) ? Buffer.from(id.slice(1), 'base64url').toString() : null);

/** Every file under dir, as paths relative to it with '/' separators, folders before their contents. */
function walk(dir, prefix = '') {
    if (!fs.existsSync(dir)) return [];
    return fs.readdirSync(dir, { withFileTypes: true }).sort((a, b) => a.name.localeCompare(b.name)).flatMap((entry) => {
        const rel = prefix + entry.name;
        return entry.isDirectory() ? [{ rel, dir: true }, ...walk(path.join(dir, entry.name), rel + '/')] : [{ rel, dir: false }];
    });
}

/** A path inside base from a relative one, or null when it would leave base. */
function inside(base, rel) {
    const full = path.resolve(base, rel);
    return full === base || full.startsWith(base + path.sep) ? full : null;
}

/** Moves a file or folder to the same relative place under trashBase (kept, not deleted). */
function moveTo(full, base, trashBase) {
    const target = path.join(trashBase, path.relative(base, full));
    fs.mkdirSync(path.dirname(target), { recursive: true });
    fs.rmSync(target, { recursive: true, force: true });
    fs.renameSync(full, target);
}

module.exports = {
    root, stateDir, issue, read, bearer, mimeType, accountDir, accounts, consentPage, escape, body, form, json, html,
    redirect, sendFile, page, idOf, relOf, walk, inside, moveTo,
};
