// Stand-in for the Gmail API v1 calls Jalveren's GmailSystem makes (stubs/Gmail): the profile,
// the message list, a message, an attachment's body, and moving a message to the trash. Signed in
// through Google's stand-in (google.js). A message is a folder <root>/google/<email>/gmail/<id>/,
// named by its id; its files are its attachments and its internalDate is the folder's mtime.
// Trashed messages are moved to trash/gmail/<id>/.
'use strict';

const fs = require('fs');
const path = require('path');
const common = require('./common');
const google = require('./google');

const gmailDir = (account) => path.join(common.accountDir('google', account), 'gmail');
const trashDir = (account) => path.join(common.accountDir('google', account), 'trash', 'gmail');
const attachmentId = (name) => Buffer.from(name).toString('base64url');
const attachments = (dir) => fs.readdirSync(dir, { withFileTypes: true }).filter((e) => e.isFile()).map((e) => e.name).sort();

/** The folder of a message in the mailbox (or, with trashed, in the trash too), or null. */
function messageDir(account, id, trashed) {
    return [gmailDir(account), ...(trashed ? [trashDir(account)] : [])].map((base) => {
        const dir = common.inside(base, id);
        return dir && dir !== base && fs.existsSync(dir) && fs.statSync(dir).isDirectory() ? dir : null;
    }).find(Boolean) || null;
}

/** The mailbox's message ids, newest first. */
function messageIds(account) {
    const ids = fs.existsSync(gmailDir(account)) ? fs.readdirSync(gmailDir(account)).filter((id) => messageDir(account, id)) : [];
    return ids.sort((a, b) => fs.statSync(messageDir(account, b)).mtimeMs - fs.statSync(messageDir(account, a)).mtimeMs);
}

/** The message resource (format=full): a multipart/mixed payload with a text part and one part per attachment. */
function message(account, id) {
    const dir = messageDir(account, id, true);
    const parts = attachments(dir).map((name, i) => ({
        partId: String(i + 1), mimeType: common.mimeType(name), filename: name,
        body: { attachmentId: attachmentId(name), size: fs.statSync(path.join(dir, name)).size },
    }));
    return {
        id, threadId: id, labelIds: [dir.startsWith(trashDir(account)) ? 'TRASH' : 'INBOX'], snippet: '',
        internalDate: String(fs.statSync(dir).mtime.getTime()), sizeEstimate: parts.reduce((sum, part) => sum + part.body.size, 0),
        payload: { partId: '', mimeType: 'multipart/mixed', filename: '', body: { size: 0 },
            parts: [{ partId: '0', mimeType: 'text/plain', filename: '', body: { size: 0 } }, ...parts] },
    };
}

async function gmail(req, res, url, account) {
    const parts = url.pathname.split('/').filter(Boolean).slice(4).map(decodeURIComponent); // after gmail/v1/users/me
    const unknown = () => common.json(res, 404, { error: { code: 404, message: 'Requested entity was not found.' } });

    if (parts[0] === 'profile' && req.method === 'GET') {
        const total = messageIds(account).length;
        return common.json(res, 200, { emailAddress: account, messagesTotal: total, threadsTotal: total, historyId: '1' });
    }
    if (parts[0] !== 'messages') return false;

    if (parts.length === 1 && req.method === 'GET') {
        // The trash is left out, as includeSpamTrash is not asked for; "has:attachment" keeps the
        // messages with files.
        const withFiles = /\bhas:attachment\b/.test(url.searchParams.get('q') || '');
        const ids = messageIds(account).filter((id) => !withFiles || attachments(messageDir(account, id)).length > 0);
        const { items, next } = common.page(ids, url.searchParams.get('maxResults'), url.searchParams.get('pageToken'), 100, 500);
        return common.json(res, 200, {
            messages: items.length ? items.map((id) => ({ id, threadId: id })) : undefined, nextPageToken: next, resultSizeEstimate: ids.length,
        });
    }

    const dir = messageDir(account, parts[1] || '', true);
    if (!dir) return unknown();
    if (parts.length === 2 && req.method === 'GET') return common.json(res, 200, message(account, parts[1]));
    if (parts.length === 3 && parts[2] === 'trash' && req.method === 'POST') {
        // A message already in the trash stays there.
        if (!dir.startsWith(trashDir(account))) common.moveTo(dir, gmailDir(account), trashDir(account));
        return common.json(res, 200, message(account, parts[1]));
    }
    if (parts.length === 4 && parts[2] === 'attachments' && req.method === 'GET') {
        const name = attachments(dir).find((file) => attachmentId(file) === parts[3]);
        if (!name) return unknown();
        const data = fs.readFileSync(path.join(dir, name));
        // URL-safe base64 with its padding, as Gmail sends it.
        return common.json(res, 200, { attachmentId: parts[3], size: data.length, data: data.toString('base64').replace(/\+/g, '-').replace(/\//g, '_') });
    }
    return false;
}

module.exports = {
    hosts: /^gmail\.googleapis\.com$/,
    handle(req, res, url) {
        if (!/^\/gmail\/v1\/users\/me\//.test(url.pathname)) return false;
        const account = google.caller(req, res);
        return account && gmail(req, res, url, account);
    },
};
