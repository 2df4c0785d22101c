// Stand-in for the Amazon S3 REST calls Jalveren's AmazonSystem makes through AWSSDK.S3: list
// buckets, bucket location, create bucket, list objects v2 (paged with continuation tokens), get,
// put (plain, or aws-chunked with or without chunk signatures and a checksum trailer) and delete
// objects. Requests are signed with AWS Signature Version 4, checked here for real against the key
// pairs given in JALVEREN_S3_KEYS ("ACCESSKEY:SECRET", comma-separated); any other key or secret is
// refused as S3 refuses it. An account is <root>/s3/<access key>, a bucket a folder in it; a key is
// a file's path in its bucket, and a folder in a bucket is the folder key "name/" (the empty object
// made for a folder). A bucket made by hand is in eu-west-1; one made with create bucket is in the
// location it was made with, which S3 reports as it was given (none, for us-east-1: empty; the
// legacy "EU" for eu-west-1). Buckets are addressed virtual-host style
// (<bucket>.s3.<region>.amazonaws.com) or path style (s3.<region>.amazonaws.com/<bucket>).
'use strict';

const fs = require('fs');
const path = require('path');
const crypto = require('crypto');
const common = require('./common');

const REGION = 'eu-west-1';
// The location constraint of each bucket made with create bucket, by "<access key>/<bucket>".
const locationsFile = path.join(common.stateDir, 's3-locations.json');
const locations = () => (fs.existsSync(locationsFile) ? JSON.parse(fs.readFileSync(locationsFile, 'utf8')) : {});
const locationOf = (accessKey, bucket) => locations()[`${accessKey}/${bucket}`] ?? REGION;
const regionOf = (location) => (location === '' ? 'us-east-1' : location === 'EU' ? 'eu-west-1' : location);
const NS = 'http://s3.amazonaws.com/doc/2006-03-01/';
const EMPTY = crypto.createHash('sha256').digest('hex');
const keys = new Map((process.env.JALVEREN_S3_KEYS || '').split(',').filter(Boolean).map((pair) => pair.split(/:(.*)/s).slice(0, 2)));

// CRC-32 (the checksum the SDK sends), computed here: zlib.crc32 needs Node 20.15.
const CRC_TABLE = Array.from({ length: 256 }, (_, n) => {
    for (let k = 0; k < 8; k++) n = n & 1 ? 0xedb88320 ^ (n >>> 1) : n >>> 1;
    return n >>> 0;
});
const crc32 = (data) => (data.reduce((crc, byte) => CRC_TABLE[(crc ^ byte) & 0xff] ^ (crc >>> 8), 0xffffffff) ^ 0xffffffff) >>> 0;
const sha256 = (data) => crypto.createHash('sha256').update(data).digest('hex');
const hmac = (key, text) => crypto.createHmac('sha256', key).update(text).digest();
const md5 = (data) => `"${crypto.createHash('md5').update(data).digest('hex')}"`;
const xmlEscape = (text) => String(text).replace(/[&<>"']/g, (c) => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;', "'": '&apos;' }[c]));
const xmlUnescape = (text) => text.replace(/&(amp|lt|gt|quot|apos|#\d+|#x[0-9a-f]+);/gi, (m, e) => ({ amp: '&', lt: '<', gt: '>', quot: '"', apos: "'" }[e]
    ?? String.fromCodePoint(Number(e[1].toLowerCase() === 'x' ? '0' + e.slice(1) : e.slice(1)))));
// SigV4's URI encoding: everything but A-Z a-z 0-9 - _ . ~ is percent-encoded.
const uriEncode = (text) => encodeURIComponent(text).replace(/[!'()*]/g, (c) => '%' + c.charCodeAt(0).toString(16).toUpperCase());

function xml(res, status, body, headers = {}) {
    const text = `<?xml version="1.0" encoding="UTF-8"?>\n${body}`;
    res.writeHead(status, { 'Content-Type': 'application/xml', 'Content-Length': Buffer.byteLength(text), ...headers });
    res.end(text);
}

function fail(res, status, code, message, extra = '') {
    xml(res, status, `<Error><Code>${code}</Code><Message>${xmlEscape(message)}</Message>${extra}<RequestId>${crypto.randomBytes(8).toString('hex').toUpperCase()}</RequestId></Error>`);
}

// ---- Signature Version 4 ----------------------------------------------------------------------

/** The access key when the request's SigV4 signature holds, with what the body's chunks are signed with; else answers the refusal and gives null. */
function authenticate(req, res) {
    const auth = /^AWS4-HMAC-SHA256 Credential=([^/]+)\/(\d{8})\/([^/]+)\/s3\/aws4_request, ?SignedHeaders=([^,]+), ?Signature=([0-9a-f]{64})$/
        .exec(req.headers.authorization || '');
    if (!auth) {
        fail(res, 403, 'AccessDenied', 'Access Denied');
        return null;
    }
    const [, accessKey, day, region, signedHeaders, signature] = auth;
    if (!keys.has(accessKey)) {
        fail(res, 403, 'InvalidAccessKeyId', 'The AWS Access Key Id you provided does not exist in our records.', `<AWSAccessKeyId>${xmlEscape(accessKey)}</AWSAccessKeyId>`);
        return null;
    }
    const [rawPath, rawQuery = ''] = req.url.split(/\?(.*)/s);
    const query = rawQuery.split('&').filter(Boolean).map((part) => /^([^=]*)=?(.*)$/s.exec(part).slice(1)
        .map((text) => uriEncode(decodeURIComponent(text)))).sort(([a, x], [b, y]) => (a < b ? -1 : a > b ? 1 : x < y ? -1 : x > y ? 1 : 0));
    const headers = signedHeaders.split(';').map((name) => `${name}:${String(req.headers[name] ?? '').trim().replace(/\s+/g, ' ')}\n`).join('');
    // As S3 does: the path decoded, then each segment encoded once.
    const uri = rawPath.split('/').map((segment) => uriEncode(decodeURIComponent(segment))).join('/');
    const canonical = [req.method, uri, query.map(([k, v]) => `${k}=${v}`).join('&'), headers, signedHeaders, req.headers['x-amz-content-sha256'] || EMPTY].join('\n');
    const scope = `${day}/${region}/s3/aws4_request`;
    const signingKey = hmac(hmac(hmac(hmac('AWS4' + keys.get(accessKey), day), region), 's3'), 'aws4_request');
    const sign = (kind, previous, ...hashes) => hmac(signingKey, [kind, req.headers['x-amz-date'], scope, ...(previous ? [previous] : []), ...hashes].join('\n')).toString('hex');
    if (sign('AWS4-HMAC-SHA256', null, sha256(canonical)) !== signature) {
        fail(res, 403, 'SignatureDoesNotMatch', 'The request signature we calculated does not match the signature you provided. Check your key and signing method.',
            `<AWSAccessKeyId>${xmlEscape(accessKey)}</AWSAccessKeyId>`);
        return null;
    }
    return { accessKey, signature, sign };
}

/**
 * The object's bytes from the body as sent: plain (its SHA-256 checked when signed), or aws-chunked,
 * each chunk's signature checked when the chunks are signed; a CRC32 checksum sent in a header or
 * the trailer is checked too. Null (answered) when any check fails.
 */
async function payload(req, res, auth) {
    const raw = await common.body(req);
    const mode = req.headers['x-amz-content-sha256'] || '';
    let data = raw;
    const trailer = {};
    if (mode.startsWith('STREAMING-')) {
        const signed = mode.startsWith('STREAMING-AWS4-HMAC-SHA256-PAYLOAD');
        const chunks = [];
        let at = 0;
        let previous = auth.signature;
        for (;;) {
            const end = raw.indexOf('\r\n', at);
            const head = /^([0-9a-f]+)(?:;chunk-signature=([0-9a-f]{64}))?$/i.exec(raw.subarray(at, end).toString());
            if (end < 0 || !head) return fail(res, 400, 'IncompleteBody', 'The request body is not well-formed aws-chunked data.'), null;
            const chunk = raw.subarray(end + 2, end + 2 + parseInt(head[1], 16));
            if (signed && auth.sign('AWS4-HMAC-SHA256-PAYLOAD', previous, EMPTY, sha256(chunk)) !== head[2]) {
                return fail(res, 403, 'SignatureDoesNotMatch', 'The chunk signature does not match.'), null;
            }
            previous = head[2];
            chunks.push(chunk);
            at = end + 2 + chunk.length + (chunk.length ? 2 : 0);
            if (!chunk.length) break;
        }
        for (const line of raw.subarray(at).toString().split('\r\n').filter(Boolean)) {
            const [name, value] = line.split(/:(.*)/s);
            trailer[name.trim().toLowerCase()] = value.trim();
        }
        const signature = trailer['x-amz-trailer-signature'];
        delete trailer['x-amz-trailer-signature'];
        const canonicalTrailer = Object.entries(trailer).map(([name, value]) => `${name}:${value}\n`).join('');
        if (signature && auth.sign('AWS4-HMAC-SHA256-TRAILER', previous, sha256(canonicalTrailer)) !== signature) {
            return fail(res, 403, 'SignatureDoesNotMatch', 'The trailer signature does not match.'), null;
        }
        data = Buffer.concat(chunks);
    } else if (mode !== 'UNSIGNED-PAYLOAD' && mode !== sha256(raw)) {
        return fail(res, 400, 'XAmzContentSHA256Mismatch', "The provided 'x-amz-content-sha256' header does not match what was computed."), null;
    }
    const crc = trailer['x-amz-checksum-crc32'] || req.headers['x-amz-checksum-crc32'];
    if (crc) {
        const computed = Buffer.alloc(4);
        computed.writeUInt32BE(crc32(data));
        if (computed.toString('base64') !== crc) return fail(res, 400, 'BadDigest', 'The CRC32 you specified did not match the calculated checksum.'), null;
    }
    return data;
}

// ---- buckets and objects ----------------------------------------------------------------------

/** Every key of the bucket in S3's order: files by their path, folders as "path/". */
function objects(dir) {
    return common.walk(dir).map((e) => ({ key: e.rel + (e.dir ? '/' : ''), full: path.join(dir, e.rel), dir: e.dir }))
        .sort((a, b) => Buffer.compare(Buffer.from(a.key), Buffer.from(b.key)));
}

function listBuckets(res, accessKey) {
    const dir = common.accountDir('s3', accessKey);
    const buckets = common.accounts(`s3/${accessKey}`).map((name) => `<Bucket><Name>${xmlEscape(name)}</Name>`
        + `<CreationDate>${fs.statSync(path.join(dir, name)).birthtime.toISOString()}</CreationDate><BucketRegion>${regionOf(locationOf(accessKey, name))}</BucketRegion></Bucket>`);
    const owner = sha256(accessKey);
    xml(res, 200, `<ListAllMyBucketsResult xmlns="${NS}"><Owner><ID>${owner}</ID><DisplayName>${owner.slice(0, 12)}</DisplayName></Owner>`
        + `<Buckets>${buckets.join('')}</Buckets></ListAllMyBucketsResult>`);
}

function listObjects(res, url, bucket, dir) {
    const q = Object.fromEntries(url.searchParams);
    const max = Math.min(Number(q['max-keys'] ?? 1000), 1000);
    const after = q['continuation-token'] ? Buffer.from(q['continuation-token'], 'base64url').toString() : q['start-after'] || '';
    const all = objects(dir).filter((o) => Buffer.compare(Buffer.from(o.key), Buffer.from(after)) > 0);
    const items = all.slice(0, max);
    const encode = q['encoding-type'] === 'url' ? uriEncode : (text) => text;
    const contents = items.map((o) => {
        const stat = fs.statSync(o.full);
        return `<Contents><Key>${xmlEscape(encode(o.key))}</Key><LastModified>${stat.mtime.toISOString()}</LastModified>`
            + `<ETag>${xmlEscape(md5(o.dir ? '' : fs.readFileSync(o.full)))}</ETag><Size>${o.dir ? 0 : stat.size}</Size><StorageClass>STANDARD</StorageClass></Contents>`;
    });
    const truncated = all.length > max;
    xml(res, 200, `<ListBucketResult xmlns="${NS}"><Name>${xmlEscape(bucket)}</Name><Prefix></Prefix><KeyCount>${items.length}</KeyCount>`
        + `<MaxKeys>${max}</MaxKeys>${q['encoding-type'] ? `<EncodingType>${xmlEscape(q['encoding-type'])}</EncodingType>` : ''}<IsTruncated>${truncated}</IsTruncated>`
        + (q['continuation-token'] ? `<ContinuationToken>${xmlEscape(q['continuation-token'])}</ContinuationToken>` : '')
        + (truncated ? `<NextContinuationToken>${Buffer.from(items[items.length - 1].key).toString('base64url')}</NextContinuationToken>` : '')
        + `${contents.join('')}</ListBucketResult>`);
}

/** Deletes the keys a DeleteObjects body names: files first, then folder keys deepest first, each folder only once it is empty. */
function deleteObjects(res, dir, body) {
    const names = [...body.toString().matchAll(/<Key>([\s\S]*?)<\/Key>/g)].map((m) => xmlUnescape(m[1]));
    const order = [...new Set(names)].sort((a, b) => a.endsWith('/') - b.endsWith('/') || b.split('/').length - a.split('/').length);
    for (const key of order) {
        const full = common.inside(dir, key);
        if (full === null || full === dir || !fs.existsSync(full)) continue;
        if (!fs.statSync(full).isDirectory()) fs.rmSync(full);
        else if (key.endsWith('/') && fs.readdirSync(full).length === 0) fs.rmdirSync(full);
    }
    xml(res, 200, `<DeleteResult xmlns="${NS}">${names.map((key) => `<Deleted><Key>${xmlEscape(key)}</Key></Deleted>`).join('')}</DeleteResult>`);
}

async function handle(req, res, url, host) {
    const auth = authenticate(req, res);
    if (!auth) return undefined;
    const virtual = /^(.+)\.s3(?:[.-]dualstack)?(?:[.-][a-z0-9-]+)?\.amazonaws\.com$/.exec(host);
    const parts = url.pathname.split('/');
    const bucket = virtual ? virtual[1] : decodeURIComponent(parts[1] || '');
    const key = decodeURIComponent((virtual ? parts.slice(1) : parts.slice(2)).join('/'));
    const account = common.accountDir('s3', auth.accessKey);
    if (!bucket) return req.method === 'GET' ? listBuckets(res, auth.accessKey) : false;

    const dir = common.inside(account, bucket);
    const body = await payload(req, res, auth);
    if (body === null) return undefined;
    if (req.method === 'PUT' && !key) {
        if (!/^[a-z0-9][a-z0-9.-]{1,61}[a-z0-9]$/.test(bucket)) return fail(res, 400, 'InvalidBucketName', 'The specified bucket is not valid.', `<BucketName>${xmlEscape(bucket)}</BucketName>`);
        if (fs.existsSync(dir)) return fail(res, 409, 'BucketAlreadyOwnedByYou', 'Your previous request to create the named bucket succeeded and you already own it.');
        fs.mkdirSync(dir, { recursive: true });
        const constraint = /<LocationConstraint>([^<]*)<\/LocationConstraint>/.exec(body.toString());
        fs.writeFileSync(locationsFile, JSON.stringify({ ...locations(), [`${auth.accessKey}/${bucket}`]: constraint ? constraint[1] : '' }));
        res.writeHead(200, { Location: `/${bucket}`, 'Content-Length': 0 });
        return res.end();
    }
    if (dir === null || dir === account || !fs.existsSync(dir)) return fail(res, 404, 'NoSuchBucket', 'The specified bucket does not exist', `<BucketName>${xmlEscape(bucket)}</BucketName>`);
    if (!key) {
        if (req.method === 'GET' && url.searchParams.has('location')) return xml(res, 200, `<LocationConstraint xmlns="${NS}">${xmlEscape(locationOf(auth.accessKey, bucket))}</LocationConstraint>`);
        if (req.method === 'GET' && url.searchParams.get('list-type') === '2') return listObjects(res, url, bucket, dir);
        if (req.method === 'POST' && url.searchParams.has('delete')) return deleteObjects(res, dir, body);
        return false;
    }

    const full = common.inside(dir, key);
    if (full === null) return fail(res, 400, 'InvalidArgument', 'The key is not valid.');
    if (req.method === 'PUT') {
        if (key.endsWith('/')) fs.mkdirSync(full, { recursive: true });
        else {
            fs.mkdirSync(path.dirname(full), { recursive: true });
            fs.writeFileSync(full, body);
        }
        res.writeHead(200, { ETag: md5(body), 'Content-Length': 0 });
        return res.end();
    }
    if (req.method === 'GET' || req.method === 'HEAD') {
        if (!fs.existsSync(full) || fs.statSync(full).isDirectory() !== key.endsWith('/')) return fail(res, 404, 'NoSuchKey', 'The specified key does not exist.', `<Key>${xmlEscape(key)}</Key>`);
        const stat = fs.statSync(full);
        const data = stat.isDirectory() ? Buffer.alloc(0) : fs.readFileSync(full);
        res.writeHead(200, { 'Content-Type': 'binary/octet-stream', 'Content-Length': data.length, ETag: md5(data), 'Last-Modified': stat.mtime.toUTCString(), 'Accept-Ranges': 'bytes' });
        return res.end(req.method === 'HEAD' ? undefined : data);
    }
    return false;
}

module.exports = { hosts: /(^|\.)amazonaws\.com$/, handle };
