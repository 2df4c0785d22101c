// Stand-in for Google's sign-in (OAuth 2.0 for installed apps) and the Drive v3 calls Jalveren's
// GoogleDriveSystem and GooglePhotosSystem make. An account is <root>/google/<email>; its drive is
// the folder drive/ in it, trashed items go to trash/drive/. An item's id is its path in the
// drive, base64url-encoded behind an "i"; the drive's root is "i".
'use strict';

const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const common = require('./common');

const FOLDER = 'application/vnd.google-apps.folder';
const QUOTA = 15 * 1024 ** 3;
const { mimeType } = common;

const usedCodes = new Set();
const uploads = new Map();

// ---- sign-in ----------------------------------------------------------------------------------

// The consent page: the app's browser visits it, and "Allow" sends the browser back to the app's
// loopback redirect_uri with a code.
function authorize(req, res, url) {
    const q = Object.fromEntries(url.searchParams);
    const back = new URL(q.redirect_uri);
    if (q.state) back.searchParams.set('state', q.state);
    if (q.consent === 'deny') {
        back.searchParams.set('error', 'access_denied');
        return common.redirect(res, back.href);
    }
    if (q.consent !== 'allow' || !common.accounts('google').includes(q.account)) {
        return common.consentPage(req, res, 'google', `Sign in to ${q.client_id} with Google`);
    }
    back.searchParams.set('code', common.issue('google', 'code', q.account, 600,
        { r: q.redirect_uri, c: q.client_id, ch: q.code_challenge || null, s: q.scope }));
    back.searchParams.set('scope', q.scope || '');
    common.redirect(res, back.href);
}

async function token(req, res) {
    const q = await common.form(req);
    let claims;
    if (q.grant_type === 'authorization_code') {
        claims = common.read(q.code, 'google', 'code');
        const verifier = q.code_verifier && crypto.createHash('sha256').update(q.code_verifier).digest('base64url');
        if (!claims || usedCodes.has(claims.n) || claims.r !== q.redirect_uri || claims.c !== q.client_id || (claims.ch && claims.ch !== verifier)) {
            return common.json(res, 400, { error: 'invalid_grant', error_description: 'Bad or used authorization code.' });
        }
        usedCodes.add(claims.n);
    } else if (q.grant_type === 'refresh_token') {
        claims = common.read(q.refresh_token, 'google', 'refresh');
        if (!claims) return common.json(res, 400, { error: 'invalid_grant', error_description: 'Token has been expired or revoked.' });
    } else {
        return common.json(res, 400, { error: 'unsupported_grant_type' });
    }
    common.json(res, 200, {
        access_token: common.issue('google', 'access', claims.a, 3600),
        expires_in: 3599,
        refresh_token: q.grant_type === 'refresh_token' ? undefined : common.issue('google', 'refresh', claims.a, 10 * 365 * 86400, { s: claims.s }),
        scope: claims.s,
        token_type: 'Bearer',
    });
}

/** The Google account an API call's access token names; null, after answering 401, when none. */
function caller(req, res) {
    const account = common.bearer(req, 'google');
    if (!account) common.json(res, 401, { error: { code: 401, message: 'Request had invalid authentication credentials.' } });
    return account;
}

// ---- Drive v3 ---------------------------------------------------------------------------------

const driveDir = (account) => path.join(common.accountDir('google', account), 'drive');
const { idOf, relOf } = common;

/** The Drive file resource of a path in the drive (null when nothing is there). */
function resource(account, rel) {
    const full = common.inside(driveDir(account), rel);
    if (full === null || !fs.existsSync(full)) return null;
    const stat = fs.statSync(full);
    const name = rel === '' ? 'My Drive' : path.basename(rel);
    const item = { kind: 'drive#file', id: idOf(rel), name, modifiedTime: stat.mtime.toISOString(), trashed: false };
    if (rel !== '') item.parents = [idOf(path.posix.dirname(rel) === '.' ? '' : path.posix.dirname(rel))];
    if (stat.isDirectory()) {
        return { ...item, mimeType: FOLDER, webViewLink: `https://drive.google.com/drive/folders/${item.id}` };
    }
    const extension = path.extname(name).slice(1);
    return {
        ...item, mimeType: mimeType(name), size: String(stat.size), fileExtension: extension || undefined,
        md5Checksum: crypto.createHash('md5').update(fs.readFileSync(full)).digest('hex'),
        webViewLink: `https://drive.google.com/file/d/${item.id}/view`,
    };
}

function usage(account) {
    const dir = common.accountDir('google', account);
    return common.walk(dir).filter((e) => !e.dir).reduce((sum, e) => sum + fs.statSync(path.join(dir, e.rel)).size, 0);
}

/** Writes a new item from its metadata (name, parents) and returns its resource. */
function create(account, meta, data) {
    const parent = relOf((meta.parents || ['root'])[0]);
    const parentDir = parent === null ? null : common.inside(driveDir(account), parent);
    const full = parentDir && meta.name && common.inside(parentDir, meta.name);
    if (!full || !fs.existsSync(parentDir) && parent !== '') return null;
    fs.mkdirSync(parentDir, { recursive: true });
    if (meta.mimeType === FOLDER) fs.mkdirSync(full, { recursive: true });
    else fs.writeFileSync(full, data || Buffer.alloc(0));
    return resource(account, path.relative(driveDir(account), full).split(path.sep).join('/'));
}

async function drive(req, res, url, account) {
    const upload = url.pathname.startsWith('/upload/');
    const parts = url.pathname.split('/').filter(Boolean).slice(upload ? 3 : 2); // after [upload/]drive/v3
    const unknown = () => common.json(res, 404, { error: { code: 404, message: 'File not found.' } });

    if (parts[0] === 'about' && req.method === 'GET') {
        const used = usage(account);
        return common.json(res, 200, {
            kind: 'drive#about',
            user: { kind: 'drive#user', displayName: account.split('@')[0], emailAddress: account },
            storageQuota: { limit: String(QUOTA), usage: String(used), usageInDrive: String(used) },
        });
    }
    if (parts[0] !== 'files') return false;

    if (upload && req.method === 'POST' && url.searchParams.get('uploadType') === 'resumable') {
        const id = crypto.randomBytes(12).toString('hex');
        uploads.set(id, { account, meta: JSON.parse((await common.body(req)).toString() || '{}'), chunks: [], received: 0 });
        res.writeHead(200, { Location: `https://${req.headers.host}/upload/drive/v3/files?uploadType=resumable&upload_id=${id}`, 'Content-Length': 0 });
        return res.end();
    }
    if (upload && req.method === 'PUT') {
        const session = uploads.get(url.searchParams.get('upload_id'));
        if (!session || session.account !== account) return unknown();
        const data = await common.body(req);
        const range = /bytes (?:(\d+)-(\d+)|\*)\/(\d+|\*)/.exec(req.headers['content-range'] || '');
        if (range && range[1] !== undefined && Number(range[1]) !== session.received) {
            return common.json(res, 400, { error: { code: 400, message: 'Chunk out of order.' } });
        }
        session.chunks.push(data);
        session.received += data.length;
        if (range && range[3] !== '*' && session.received < Number(range[3])) {
            res.writeHead(308, { Range: `bytes=0-${session.received - 1}`, 'Content-Length': 0 });
            return res.end();
        }
        uploads.delete(url.searchParams.get('upload_id'));
        const item = create(account, session.meta, Buffer.concat(session.chunks));
        return item ? common.json(res, 200, item) : common.json(res, 404, { error: { code: 404, message: 'Parent not found.' } });
    }
    if (parts.length === 1 && req.method === 'GET') {
        const items = common.walk(driveDir(account)).map((e) => resource(account, e.rel));
        const { items: files, next } = common.page(items, url.searchParams.get('pageSize'), url.searchParams.get('pageToken'), 100, 1000);
        return common.json(res, 200, { kind: 'drive#fileList', nextPageToken: next, files });
    }
    if (parts.length === 1 && req.method === 'POST') {
        const item = create(account, JSON.parse((await common.body(req)).toString() || '{}'));
        return item ? common.json(res, 200, item) : common.json(res, 404, { error: { code: 404, message: 'Parent not found.' } });
    }

    const rel = relOf(parts[1] || '');
    const item = rel === null ? null : resource(account, rel);
    if (!item) return unknown();
    if (req.method === 'GET' && url.searchParams.get('alt') === 'media') {
        if (item.mimeType === FOLDER) return common.json(res, 403, { error: { code: 403, message: 'Only files with binary content can be downloaded.' } });
        return common.sendFile(req, res, path.join(driveDir(account), rel), item.mimeType);
    }
    if (req.method === 'GET') return common.json(res, 200, item);
    if (req.method === 'PATCH' && rel !== '') {
        const patch = JSON.parse((await common.body(req)).toString() || '{}');
        if (patch.trashed === true) {
            common.moveTo(path.join(driveDir(account), rel), driveDir(account), path.join(common.accountDir('google', account), 'trash', 'drive'));
            return common.json(res, 200, { ...item, trashed: true });
        }
        return common.json(res, 200, item);
    }
    return false;
}

module.exports = {
    hosts: /^(accounts\.google\.com|oauth2\.googleapis\.com|www\.googleapis\.com)$/,
    handle(req, res, url, host) {
        if (host === 'accounts.google.com' && /^\/o\/oauth2(\/v2)?\/auth$/.test(url.pathname)) return authorize(req, res, url);
        if (req.method === 'POST' && /^\/(token|o\/oauth2\/token|oauth2\/v4\/token)$/.test(url.pathname)) return token(req, res);
        if (host === 'www.googleapis.com' && /^\/(upload\/)?drive\/v3\//.test(url.pathname)) {
            const account = caller(req, res);
            return account && drive(req, res, url, account);
        }
        return false;
    },
    caller,
};
