// Stand-in for Dropbox's OAuth 2 code flow (no redirect URI: the authorize page shows the code) and
// the API v2 calls Jalveren's DropboxSystem makes through stubs/Dropbox: users/get_current_account,
// files/list_folder (and /continue), files/download, files/upload, files/create_folder_v2,
// files/delete_v2. An account is <root>/dropbox/<email>, holding its files; deleted items are moved
// to <root>/deleted/dropbox/<email>/, out of the account's listings. A path's id is "id:" and the
// path base64url-encoded.
'use strict';

const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const common = require('./common');

const PAGE = 2000;
const BLOCK = 4 * 1024 * 1024;
const usedCodes = new Set();

// ---- sign-in ----------------------------------------------------------------------------------

function authorize(req, res, url) {
    const q = Object.fromEntries(url.searchParams);
    if (q.consent === 'deny') return common.html(res, 200, '<h1>Access denied</h1><p>The app was not allowed to reach your Dropbox.</p>');
    if (q.consent !== 'allow' || !common.accounts('dropbox').includes(q.account)) {
        return common.consentPage(req, res, 'dropbox', `${q.client_id} would like access to the files and folders in your Dropbox`);
    }
    const code = common.issue('dropbox', 'code', q.account, 600, { c: q.client_id });
    common.html(res, 200, `<h1>Access code generated</h1><p>Enter this code into ${q.client_id} to finish the process.</p>`
        + `<input class="auth-code" readonly value="${code}">`);
}

async function token(req, res) {
    const q = await common.form(req);
    if (q.grant_type !== 'authorization_code') return common.json(res, 400, { error: 'unsupported_grant_type' });
    const claims = common.read(q.code, 'dropbox', 'code');
    if (!claims || usedCodes.has(claims.n) || claims.c !== q.client_id) {
        return common.json(res, 400, { error: 'invalid_grant', error_description: "code doesn't exist or has expired" });
    }
    usedCodes.add(claims.n);
    const id = accountId(claims.a);
    common.json(res, 200, {
        access_token: common.issue('dropbox', 'access', claims.a, 10 * 365 * 86400),
        token_type: 'bearer', uid: id.slice(5), account_id: id, scope: 'account_info.read files.content.read files.content.write files.metadata.read',
    });
}

// ---- API v2 -----------------------------------------------------------------------------------

const accountId = (account) => 'dbid:' + crypto.createHash('sha256').update(account).digest('base64url').slice(0, 40);
const error = (res, status, summary) => {
    const tags = summary.split('/');
    const nested = tags.reduceRight((inner, tag) => ({ '.tag': tag, ...(inner ? { [tag]: inner } : {}) }), null);
    common.json(res, status, { error_summary: summary + '/..', error: nested });
};

/** Dropbox's content hash: the SHA-256 of the SHA-256s of the file's 4 MiB blocks, in hex. */
function contentHash(file) {
    const data = fs.readFileSync(file);
    const outer = crypto.createHash('sha256');
    for (let at = 0; at < data.length; at += BLOCK) outer.update(crypto.createHash('sha256').update(data.subarray(at, at + BLOCK)).digest());
    return outer.digest('hex');
}

/** An entry's metadata from its path under the account ("" is the root), tagged unless asked not to. */
function metadata(base, rel, tagged = true) {
    const full = path.join(base, rel);
    const stat = fs.statSync(full);
    const display = '/' + rel;
    const item = { name: path.basename(rel), path_lower: display.toLowerCase(), path_display: display, id: 'id:' + Buffer.from(rel).toString('base64url') };
    if (stat.isDirectory()) return { ...(tagged ? { '.tag': 'folder' } : {}), ...item };
    const modified = stat.mtime.toISOString().replace(/\.\d+Z$/, 'Z');
    return {
        ...(tagged ? { '.tag': 'file' } : {}), ...item, client_modified: modified, server_modified: modified,
        rev: Math.floor(stat.mtimeMs).toString(16).padStart(12, '0'), size: stat.size, is_downloadable: true, content_hash: contentHash(full),
    };
}

/** The path relative to the account for a Dropbox path ("" or "/..."), or null when malformed or outside. */
function relOf(base, dropboxPath) {
    const p = String(dropboxPath ?? '');
    if (p !== '' && (!p.startsWith('/') || p.endsWith('/'))) return null;
    const full = common.inside(base, '.' + p);
    return full === null ? null : path.relative(base, full).split(path.sep).join('/');
}

function page(res, base, rel, offset, limit, account) {
    const names = fs.readdirSync(path.join(base, rel)).sort();
    const entries = names.slice(offset, offset + limit).map((name) => metadata(base, rel ? `${rel}/${name}` : name));
    const next = offset + limit;
    common.json(res, 200, { entries, cursor: common.issue('dropbox', 'cursor', account, 86400, { r: rel, o: next, l: limit }), has_more: next < names.length });
}

async function api(req, res, url, account) {
    const base = common.accountDir('dropbox', account);
    const route = url.pathname.slice(3);
    const content = req.headers['dropbox-api-arg'] !== undefined;
    const data = await common.body(req);
    const arg = JSON.parse(content ? req.headers['dropbox-api-arg'] : data.toString() || 'null') || {};
    if (route === 'users/get_current_account') {
        const given = account.split('@')[0];
        return common.json(res, 200, {
            account_id: accountId(account), name: { given_name: given, surname: '', familiar_name: given, display_name: given, abbreviated_name: given.slice(0, 2).toUpperCase() },
            email: account, email_verified: true, disabled: false, locale: 'en', country: 'US', is_paired: false, account_type: { '.tag': 'basic' },
        });
    }
    if (route === 'files/list_folder/continue') {
        const cursor = common.read(arg.cursor, 'dropbox', 'cursor');
        if (!cursor || cursor.a !== account) return error(res, 409, 'reset');
        return page(res, base, cursor.r, cursor.o, cursor.l, account);
    }

    const rel = relOf(base, arg.path);
    if (rel === null) return error(res, 409, 'path/malformed_path');
    const full = path.join(base, rel);
    const exists = fs.existsSync(full);
    switch (route) {
    case 'files/list_folder':
        if (!exists) return error(res, 409, 'path/not_found');
        if (!fs.statSync(full).isDirectory()) return error(res, 409, 'path/not_folder');
        return page(res, base, rel, 0, Math.min(Number(arg.limit) || PAGE, PAGE), account);
    case 'files/download':
        if (!exists) return error(res, 409, 'path/not_found');
        if (fs.statSync(full).isDirectory()) return error(res, 409, 'path/not_file');
        res.setHeader('Dropbox-API-Result', JSON.stringify(metadata(base, rel, false)).replace(/[\u007f-\uffff]/g, (c) => '\\u' + c.charCodeAt(0).toString(16).padStart(4, '0')));
        return common.sendFile(req, res, full);
    case 'files/upload':
        if (rel === '') return error(res, 400, 'path/malformed_path');
        if (exists && (arg.mode !== 'overwrite' || fs.statSync(full).isDirectory())) return error(res, 409, `path/conflict/${fs.statSync(full).isDirectory() ? 'folder' : 'file'}`);
        fs.mkdirSync(path.dirname(full), { recursive: true });
        fs.writeFileSync(full, data);
        return common.json(res, 200, metadata(base, rel, false));
    case 'files/create_folder_v2':
        if (rel === '') return error(res, 409, 'path/malformed_path');
        if (exists) return error(res, 409, `path/conflict/${fs.statSync(full).isDirectory() ? 'folder' : 'file'}`);
        fs.mkdirSync(full, { recursive: true });
        return common.json(res, 200, { metadata: metadata(base, rel, false) });
    case 'files/delete_v2': {
        if (rel === '') return error(res, 409, 'path_lookup/malformed_path');
        if (!exists) return error(res, 409, 'path_lookup/not_found');
        const item = metadata(base, rel);
        common.moveTo(full, base, path.join(common.root, 'deleted', 'dropbox', account));
        return common.json(res, 200, { metadata: item });
    }
    default:
        return false;
    }
}

module.exports = {
    hosts: /^(www\.dropbox\.com|api\.dropboxapi\.com|content\.dropboxapi\.com)$/,
    handle(req, res, url, host) {
        if (host === 'www.dropbox.com' && url.pathname === '/oauth2/authorize') return authorize(req, res, url);
        if (host === 'api.dropboxapi.com' && url.pathname === '/oauth2/token' && req.method === 'POST') return token(req, res);
        if (host !== 'www.dropbox.com' && url.pathname.startsWith('/2/') && req.method === 'POST') {
            const account = common.bearer(req, 'dropbox');
            if (!account) return common.json(res, 401, { error_summary: 'invalid_access_token/..', error: { '.tag': 'invalid_access_token' } });
            return api(req, res, url, account);
        }
        return false;
    },
};
