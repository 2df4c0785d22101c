// Stand-in for the Photos Library API v1 calls Jalveren's GooglePhotosSystem and
// GooglePhotosSystemExtended make (stubs/PhotosLibrary): searching the media items, getting one,
// listing and creating albums, adding items to an album; and for the base URL downloads
// (lh3.googleusercontent.com), which carry no sign-in. Signed in through Google's stand-in
// (google.js). The library is the folder <root>/google/<email>/photos/: each file in it (subfolders
// included) is a media item, named by its file name, created at its mtime. An album is a folder
// albums/<title>/; an item added to it is a symbolic link to its file, at the same relative path.
// A base URL serves the file's own bytes for every size or download suffix (nothing is scaled).
'use strict';

const fs = require('fs');
const path = require('path');
const common = require('./common');
const google = require('./google');

const photosDir = (account) => path.join(common.accountDir('google', account), 'photos');
const albumsDir = (account) => path.join(common.accountDir('google', account), 'albums');
const encode = (text) => Buffer.from(text).toString('base64url');
const decode = (id) => (/^[\w-]+$/.test(id) ? Buffer.from(id, 'base64url').toString() : '');
/** The folder of an album's title, or null for a title that is no plain folder name. */
const albumDir = (account, title) => (title && !/[/\\]|^\.\.?$/.test(title) ? path.join(albumsDir(account), title) : null);
const error = (res, status, message) => common.json(res, status, { error: { code: status, message } });

/** An image's width and height from its header (PNG, GIF, JPEG), or null. */
function dimensions(file) {
    const b = fs.readFileSync(file);
    if (b.length > 24 && b.toString('latin1', 1, 4) === 'PNG') return [b.readUInt32BE(16), b.readUInt32BE(20)];
    if (b.length > 10 && b.toString('latin1', 0, 3) === 'GIF') return [b.readUInt16LE(6), b.readUInt16LE(8)];
    for (let i = 2; b[0] === 0xff && b[1] === 0xd8 && i + 9 < b.length && b[i] === 0xff; i += 2 + b.readUInt16BE(i + 2)) {
        if (b[i + 1] >= 0xc0 && b[i + 1] <= 0xcf && ![0xc4, 0xc8, 0xcc].includes(b[i + 1])) return [b.readUInt16BE(i + 7), b.readUInt16BE(i + 5)];
    }
    return null;
}

/** The media item of a file of the library (its path relative to photos/), or null. */
function mediaItem(account, rel) {
    const full = rel && common.inside(photosDir(account), rel);
    if (!full || !fs.existsSync(full) || !fs.statSync(full).isFile()) return null;
    const id = encode(rel);
    const mimeType = common.mimeType(full);
    const pixels = dimensions(full);
    const base = common.issue('google', 'media', account, 3600, { f: rel });
    return {
        id, productUrl: `https://photos.google.com/lr/photo/${id}`, baseUrl: `https://lh3.googleusercontent.com/lr/${base}`,
        mimeType, filename: path.basename(rel),
        mediaMetadata: {
            creationTime: fs.statSync(full).mtime.toISOString(),
            width: pixels ? String(pixels[0]) : undefined, height: pixels ? String(pixels[1]) : undefined,
            ...(mimeType.startsWith('video/') ? { video: { status: 'READY' } } : { photo: {} }),
        },
    };
}

function album(account, title) {
    const dir = albumDir(account, title);
    return { id: encode(title), title, productUrl: `https://photos.google.com/lr/album/${encode(title)}`, isWriteable: true,
        mediaItemsCount: String(common.walk(dir).filter((e) => !e.dir).length) };
}

async function photos(req, res, url, account) {
    const route = url.pathname.slice('/v1/'.length);
    const input = () => common.body(req).then((data) => JSON.parse(data.toString() || '{}'));

    if (route === 'mediaItems:search' && req.method === 'POST') {
        const q = await input();
        const items = common.walk(photosDir(account)).filter((e) => !e.dir).map((e) => mediaItem(account, e.rel));
        const { items: mediaItems, next } = common.page(items, q.pageSize, q.pageToken, 25, 100);
        return common.json(res, 200, mediaItems.length ? { mediaItems, nextPageToken: next } : {});
    }
    if (route.startsWith('mediaItems/') && req.method === 'GET') {
        const item = mediaItem(account, decode(decodeURIComponent(route.slice('mediaItems/'.length))));
        return item ? common.json(res, 200, item) : error(res, 404, 'Requested entity was not found.');
    }
    if (route === 'albums' && req.method === 'GET') {
        const titles = fs.existsSync(albumsDir(account)) ? fs.readdirSync(albumsDir(account)).sort() : [];
        const { items, next } = common.page(titles, url.searchParams.get('pageSize'), url.searchParams.get('pageToken'), 20, 50);
        return common.json(res, 200, items.length ? { albums: items.map((title) => album(account, title)), nextPageToken: next } : {});
    }
    if (route === 'albums' && req.method === 'POST') {
        const title = ((await input()).album || {}).title;
        if (!albumDir(account, title)) return error(res, 400, 'Invalid album title.');
        fs.mkdirSync(albumDir(account, title), { recursive: true });
        return common.json(res, 200, album(account, title));
    }
    const add = /^albums\/([^/]+):batchAddMediaItems$/.exec(route);
    if (add && req.method === 'POST') {
        const dir = albumDir(account, decode(decodeURIComponent(add[1])));
        const rels = ((await input()).mediaItemIds || []).map(decode);
        if (!dir || !fs.existsSync(dir)) return error(res, 404, 'Requested entity was not found.');
        if (rels.length === 0 || rels.length > 50 || rels.some((rel) => !mediaItem(account, rel))) return error(res, 400, 'Request contains an invalid media item id.');
        for (const rel of rels) {
            const link = path.join(dir, rel);
            fs.mkdirSync(path.dirname(link), { recursive: true });
            if (!fs.existsSync(link)) fs.symlinkSync(path.relative(path.dirname(link), path.join(photosDir(account), rel)), link);
        }
        return common.json(res, 200, {});
    }
    return false;
}

/** A base URL with its suffix: /lr/<signed token>=<w..-h..-no, d, dv...>. */
function download(req, res, url) {
    const match = /^\/lr\/([\w.-]+)=[\w-]+$/.exec(url.pathname);
    const claims = match && common.read(match[1], 'google', 'media');
    const full = claims && common.inside(photosDir(claims.a), claims.f);
    if (!full || !fs.existsSync(full)) return error(res, 403, 'Forbidden');
    return common.sendFile(req, res, full, common.mimeType(full));
}

module.exports = {
    hosts: /^(photoslibrary\.googleapis\.com|lh3\.googleusercontent\.com)$/,
    handle(req, res, url, host) {
        if (host === 'lh3.googleusercontent.com') return download(req, res, url);
        if (!url.pathname.startsWith('/v1/')) return false;
        const account = google.caller(req, res);
        return account && photos(req, res, url, account);
    },
};
