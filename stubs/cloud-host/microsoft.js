// Stand-in for Microsoft's identity platform (the instance discovery, device code and token calls
// Microsoft.Identity.Client makes for Jalveren's OneDriveSystem, and the device login page) and
// the Microsoft Graph v1.0 OneDrive calls of OneDriveSystem, stubs/Graph and
// OldCode.ChunkedUploadProvider. An account is <root>/onedrive/<user name>; its files are the
// drive, and deleted items go to its folder .recycle/, kept out of listings. An item's id is its
// path in the drive, base64url-encoded behind an "i"; the drive's root is "i".
'use strict';

const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const common = require('./common');

const RECYCLE = '.recycle';
const QUOTA = 5 * 1024 ** 3;
const PAGE = 200;
// The tenant of personal Microsoft accounts, which the "consumers" authority signs in.
const CONSUMERS = '9188040d-6c67-4c5b-b112-36a304b66dad';
const VERIFICATION = 'https://microsoft.com/devicelogin';

// Device codes waiting for their page, by user code: { device, state: pending|approved|declined, account }.
const pending = new Map();
const uploads = new Map();

// ---- sign-in ----------------------------------------------------------------------------------

function discovery(res, url) {
    const authorize = new URL(url.searchParams.get('authorization_endpoint') || 'https://login.microsoftonline.com/common/oauth2/v2.0/authorize');
    const tenant = authorize.pathname.split('/')[1];
    common.json(res, 200, {
        tenant_discovery_endpoint: `https://login.microsoftonline.com/${tenant}/v2.0/.well-known/openid-configuration`,
        'api-version': '1.1',
        metadata: [{ preferred_network: 'login.microsoftonline.com', preferred_cache: 'login.windows.net',
            aliases: ['login.microsoftonline.com', 'login.windows.net', 'login.microsoft.com', 'sts.windows.net'] }],
    });
}

async function deviceCode(req, res) {
    const q = await common.form(req);
    let user;
    do user = crypto.randomBytes(5).toString('hex').toUpperCase().slice(0, 9); while (pending.has(user));
    const device = common.issue('onedrive', 'device', '', 900, { u: user, c: q.client_id, s: q.scope });
    pending.set(user, { device, state: 'pending', account: null });
    common.json(res, 200, {
        user_code: user, device_code: device, verification_uri: VERIFICATION, expires_in: 900, interval: 1,
        message: `To sign in, use a web browser to open the page ${VERIFICATION} and enter the code ${user} to authenticate.`,
    });
}

/** The device login page: a form for the code, then the consent choice for that code. */
function deviceLogin(req, res, url) {
    const q = Object.fromEntries(url.searchParams);
    const code = (q.otc || '').trim().toUpperCase();
    const entry = pending.get(code);
    if (!entry || entry.state !== 'pending' || !common.read(entry.device, 'onedrive', 'device')) {
        const wrong = code ? '<p>That code didn\'t work. Check the code and try again.</p>' : '';
        return common.html(res, 200, `<h1>Enter code</h1>${wrong}<form method="get"><input name="otc"><button>Next</button></form>`);
    }
    if (q.consent === 'deny') {
        entry.state = 'declined';
        return common.html(res, 200, '<h1>Sign-in declined</h1><p>You may now close this window.</p>');
    }
    if (q.consent !== 'allow' || !common.accounts('onedrive').includes(q.account)) {
        return common.consentPage(req, res, 'onedrive', `Sign in to ${common.read(entry.device, 'onedrive', 'device').c} with Microsoft`);
    }
    Object.assign(entry, { state: 'approved', account: q.account });
    common.html(res, 200, `<h1>${common.escape(q.account)}</h1><p>You have signed in on your device. You may now close this window.</p>`);
}

const error = (res, code, description) =>
    common.json(res, 400, { error: code, error_description: description, error_codes: [Number(/AADSTS(\d+)/.exec(description)[1])] });
const objectId = (account) => {
    const hex = crypto.createHash('sha1').update(account).digest('hex');
    return `00000000-0000-0000-${hex.slice(0, 4)}-${hex.slice(4, 16)}`;
};
const b64json = (value) => Buffer.from(JSON.stringify(value)).toString('base64url');

async function token(req, res) {
    const q = await common.form(req);
    let account;
    let scope;
    if (q.grant_type === 'urn:ietf:params:oauth:grant-type:device_code' || q.grant_type === 'device_code') {
        const claims = common.read(q.device_code, 'onedrive', 'device');
        const entry = claims && pending.get(claims.u);
        if (!claims) return error(res, 'expired_token', 'AADSTS70020: The provided value for the input parameter \'device_code\' is not valid or has expired.');
        if (!entry || entry.device !== q.device_code) return error(res, 'invalid_grant', 'AADSTS70000: The device code has already been used.');
        if (entry.state === 'pending') return error(res, 'authorization_pending', 'AADSTS70016: OAuth 2.0 device flow error. Authorization is pending. Continue polling.');
        pending.delete(claims.u);
        if (entry.state === 'declined') return error(res, 'authorization_declined', 'AADSTS70000: The user declined the sign-in.');
        [account, scope] = [entry.account, claims.s];
    } else if (q.grant_type === 'refresh_token') {
        const claims = common.read(q.refresh_token, 'onedrive', 'refresh');
        if (!claims || !fs.existsSync(common.accountDir('onedrive', claims.a))) {
            return error(res, 'invalid_grant', 'AADSTS70000: The refresh token has expired or is invalid.');
        }
        [account, scope] = [claims.a, q.scope || claims.s];
    } else {
        return common.json(res, 400, { error: 'unsupported_grant_type' });
    }
    const oid = objectId(account);
    const now = Math.floor(Date.now() / 1000);
    const idToken = [b64json({ typ: 'JWT', alg: 'RS256', kid: 'cloud-host' }), b64json({
        ver: '2.0', iss: `https://login.microsoftonline.com/${CONSUMERS}/v2.0`, sub: oid, aud: q.client_id, exp: now + 3600, iat: now,
        nbf: now, name: account.split('@')[0], preferred_username: account, oid, tid: CONSUMERS,
    })].join('.') + '.' + crypto.randomBytes(32).toString('base64url');
    common.json(res, 200, {
        token_type: 'Bearer', scope, expires_in: 3600, ext_expires_in: 3600,
        access_token: common.issue('onedrive', 'access', account, 3600),
        refresh_token: common.issue('onedrive', 'refresh', account, 90 * 86400, { s: scope }),
        id_token: idToken, client_info: b64json({ uid: oid, utid: CONSUMERS }),
    });
}

// ---- Graph v1.0: me/drive ---------------------------------------------------------------------

const driveDir = (account) => common.accountDir('onedrive', account);
const driveId = (account) => crypto.createHash('sha1').update(account).digest('hex').slice(0, 16).toUpperCase();
const { idOf, relOf } = common;
const listed = (rel) => rel.split('/')[0] !== RECYCLE;
const size = (full) => common.walk(full).filter((e) => !e.dir).reduce((sum, e) => sum + fs.statSync(path.join(full, e.rel)).size, 0);

/** The driveItem of a path in the drive (null when nothing, or the recycle bin, is there). */
function resource(account, rel) {
    const full = common.inside(driveDir(account), rel);
    if (full === null || !listed(rel) || !fs.existsSync(full)) return null;
    const stat = fs.statSync(full);
    const id = idOf(rel);
    const item = {
        id, name: rel === '' ? 'root' : path.posix.basename(rel), createdDateTime: stat.birthtime.toISOString(),
        lastModifiedDateTime: stat.mtime.toISOString(), webUrl: `https://onedrive.live.com/?cid=${driveId(account)}&id=${id}`,
    };
    if (rel !== '') {
        const parent = path.posix.dirname(rel) === '.' ? '' : path.posix.dirname(rel);
        item.parentReference = { driveId: driveId(account), driveType: 'personal', id: idOf(parent),
            path: '/drive/root:' + (parent && '/' + parent.split('/').map(encodeURIComponent).join('/')) };
    }
    if (stat.isDirectory()) {
        const children = fs.readdirSync(full).filter((name) => listed(rel ? `${rel}/${name}` : name));
        return { ...item, size: rel === '' ? size(full) - size(path.join(full, RECYCLE)) : size(full), folder: { childCount: children.length } };
    }
    const sha1 = crypto.createHash('sha1').update(fs.readFileSync(full)).digest('hex').toUpperCase();
    return { ...item, size: stat.size, file: { mimeType: 'application/octet-stream', hashes: { sha1Hash: sha1 } } };
}

const child = (parent, name) => (parent ? `${parent}/${name}` : name);

/** The item a Graph address names: root, items/{id}, either followed by :/{path}: */
function target(account, parts) {
    let rel = parts.base === 'root' ? '' : relOf(parts.id);
    if (rel === null) return null;
    if (parts.path) rel = child(rel, parts.path.split('/').map(decodeURIComponent).join('/'));
    return common.inside(driveDir(account), rel) ? rel : null;
}

async function graph(req, res, url, account) {
    const match = /^\/v1\.0\/me\/drive(?:\/(root|items\/([^/:]+))(?::\/(.+?):)?(?:\/(children|content|createUploadSession))?)?\/?$/.exec(url.pathname);
    if (!match) return false;
    const [, base, id, sub, action] = match;
    const notFound = () => common.json(res, 404, { error: { code: 'itemNotFound', message: 'The resource could not be found.' } });

    if (!base && req.method === 'GET') {
        const used = size(driveDir(account));
        const deleted = size(path.join(driveDir(account), RECYCLE));
        return common.json(res, 200, {
            id: driveId(account), driveType: 'personal', owner: { user: { displayName: account.split('@')[0], id: driveId(account) } },
            quota: { total: QUOTA, used, remaining: QUOTA - used, deleted, state: 'normal' },
        });
    }
    const rel = base && target(account, { base, id: id && decodeURIComponent(id), path: sub });
    if (rel === null || rel === undefined) return notFound();

    if (action === 'createUploadSession' && req.method === 'POST') {
        const parent = resource(account, path.posix.dirname(rel) === '.' ? '' : path.posix.dirname(rel));
        if (!parent || !parent.folder || !listed(rel)) return notFound();
        const session = crypto.randomBytes(18).toString('base64url');
        const expires = new Date(Date.now() + 86400 * 1000).toISOString();
        uploads.set(session, { account, rel, chunks: [], received: 0, expires });
        return common.json(res, 200, { uploadUrl: `https://api.onedrive.com/rup/${session}`, expirationDateTime: expires, nextExpectedRanges: ['0-'] });
    }
    const item = resource(account, rel);
    if (!item) return notFound();
    if (action === 'children' && req.method === 'GET' && item.folder) {
        const names = fs.readdirSync(path.join(driveDir(account), rel)).sort((a, b) => a.localeCompare(b));
        const items = names.map((name) => resource(account, child(rel, name))).filter(Boolean);
        const start = Number(url.searchParams.get('$skiptoken') || 0);
        const next = new URL(url.href);
        next.searchParams.set('$skiptoken', String(start + PAGE));
        return common.json(res, 200, { value: items.slice(start, start + PAGE), '@odata.nextLink': start + PAGE < items.length ? next.href : undefined });
    }
    if (action === 'children' && req.method === 'POST' && item.folder) {
        const meta = JSON.parse((await common.body(req)).toString() || '{}');
        const full = meta.name && common.inside(path.join(driveDir(account), rel), meta.name);
        if (!full || !meta.folder || !listed(child(rel, meta.name))) return common.json(res, 400, { error: { code: 'invalidRequest', message: 'Invalid request' } });
        if (fs.existsSync(full)) return common.json(res, 409, { error: { code: 'nameAlreadyExists', message: 'An item with the same name already exists under the parent' } });
        fs.mkdirSync(full);
        return common.json(res, 201, resource(account, child(rel, meta.name)));
    }
    if (action === 'content' && req.method === 'GET' && item.file) {
        const download = common.issue('onedrive', 'download', account, 3600, { r: rel });
        return common.redirect(res, `https://public.files.1drv.com/y4m${download}`);
    }
    if (!action && req.method === 'DELETE' && rel !== '') {
        common.moveTo(path.join(driveDir(account), rel), driveDir(account), path.join(driveDir(account), RECYCLE));
        res.writeHead(204);
        return res.end();
    }
    return false;
}

/** A pre-authenticated download address (the redirect of content). */
function download(req, res, url) {
    const claims = common.read(url.pathname.replace(/^\/y4m/, ''), 'onedrive', 'download');
    const full = claims && resource(claims.a, claims.r) && path.join(driveDir(claims.a), claims.r);
    if (!full) return common.json(res, 404, { error: { code: 'itemNotFound', message: 'The resource could not be found.' } });
    common.sendFile(req, res, full);
}

/** A byte range PUT to an upload session's address; the last one writes the file. */
async function upload(req, res, url) {
    const key = url.pathname.replace(/^\/rup\//, '');
    const session = uploads.get(key);
    if (!session) return common.json(res, 404, { error: { code: 'itemNotFound', message: 'The upload session was not found.' } });
    if (req.method !== 'PUT') return false;
    const data = await common.body(req);
    const range = /^bytes (\d+)-(\d+)\/(\d+)$/.exec(req.headers['content-range'] || '');
    if (!range || Number(range[1]) !== session.received || Number(range[2]) - Number(range[1]) + 1 !== data.length) {
        return common.json(res, 416, { error: { code: 'invalidRange', message: `Expected the range ${session.received}-` } });
    }
    session.chunks.push(data);
    session.received += data.length;
    if (session.received < Number(range[3])) {
        return common.json(res, 202, { expirationDateTime: session.expires, nextExpectedRanges: [`${session.received}-`] });
    }
    uploads.delete(key);
    const full = path.join(driveDir(session.account), session.rel);
    const existed = fs.existsSync(full);
    fs.writeFileSync(full, Buffer.concat(session.chunks));
    common.json(res, existed ? 200 : 201, resource(session.account, session.rel));
}

module.exports = {
    hosts: /^(login\.microsoftonline\.com|(www\.)?microsoft\.com|graph\.microsoft\.com|public\.files\.1drv\.com|api\.onedrive\.com)$/,
    handle(req, res, url, host) {
        if (host === 'login.microsoftonline.com') {
            const [tenant, ...rest] = url.pathname.split('/').filter(Boolean);
            const route = rest.join('/');
            if (tenant === 'common' && route === 'discovery/instance' && req.method === 'GET') return discovery(res, url);
            if (route === 'oauth2/v2.0/devicecode' && req.method === 'POST') return deviceCode(req, res);
            if (route === 'oauth2/v2.0/token' && req.method === 'POST') return token(req, res);
            return false;
        }
        if (/^(www\.)?microsoft\.com$/.test(host)) return url.pathname === '/devicelogin' ? deviceLogin(req, res, url) : false;
        if (host === 'public.files.1drv.com' && req.method === 'GET') return download(req, res, url);
        if (host === 'api.onedrive.com' && url.pathname.startsWith('/rup/')) return upload(req, res, url);
        if (host === 'graph.microsoft.com') {
            const account = common.bearer(req, 'onedrive');
            if (!account) return common.json(res, 401, { error: { code: 'InvalidAuthenticationToken', message: 'Access token is empty or invalid.' } });
            return graph(req, res, url, account);
        }
        return false;
    },
};
