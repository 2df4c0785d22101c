// Stand-in for Electron's host process, written for Jalveren. Electron cannot be installed here,
// so this Node program does its part for ElectronNET.API 13.5.1: it starts the app given as its
// arguments with /electronPort=P /electronWebPort=W in the app's content root, serves the
// socket.io 2.x bridge the app's Electron.* calls talk to, shows windows in Debian's chromium
// (browser.js) and gives their pages the `require('electron')` they call (page-shim.js).
// Dialogs and shell calls are printed here; dialog answers are read from stdin, one line each.
//
//   node stubs/electron-host/main.js [command that starts the app...]
//
// Settings (environment): JALVEREN_CONTENT_ROOT (default src/), JALVEREN_APP_VERSION (app
// version, default 2.0), JALVEREN_DARK (1: the system theme is dark), JALVEREN_UPDATE_FEED (a
// JSON or YAML file with `version`, the update on offer; unset: no update), JALVEREN_BROWSER
// (chromium's path, default /usr/bin/chromium; `none`: no window is shown),
// JALVEREN_DEBUG_PORT (chromium's remote debugging port, default a free one).
'use strict';

const fs = require('fs');
const net = require('net');
const http = require('http');
const path = require('path');
const readline = require('readline');
const { spawn } = require('child_process');
const socketIo = require('socket.io');
const { Browser } = require('./browser');
const pageShim = require('./page-shim');

const repoRoot = path.resolve(__dirname, '..', '..');
const settings = {
    contentRoot: path.resolve(process.env.JALVEREN_CONTENT_ROOT || path.join(repoRoot, 'src')),
    version: process.env.JALVEREN_APP_VERSION || '2.0',
    dark: /^(1|true|yes|dark)$/i.test(process.env.JALVEREN_DARK || ''),
    updateFeed: process.env.JALVEREN_UPDATE_FEED || '',
    browser: process.env.JALVEREN_BROWSER || '/usr/bin/chromium',
    debugPort: Number(process.env.JALVEREN_DEBUG_PORT || 0),
};

const print = (line) => process.stdout.write(`${line}\n`);
const log = (line) => process.stderr.write(`[host] ${line}\n`);

// ---- stdin: dialog answers, else commands -----------------------------------------------------

const questions = [];
let stdinOpen = true;
const input = readline.createInterface({ input: process.stdin });
input.on('line', (line) => {
    if (questions.length > 0) questions.shift().resolve(line.trim());
    else command(line.trim().split(/\s+/));
});
input.on('close', () => {
    stdinOpen = false;
    for (const question of questions.splice(0)) question.resolve(question.fallback);
});

// Prints the question and resolves with the next stdin line (the fallback once stdin is closed).
function ask(text, fallback) {
    print(text);
    if (!stdinOpen) {
        print(`  (stdin closed: answered "${fallback}")`);
        return Promise.resolve(fallback);
    }
    return new Promise((resolve) => questions.push({ resolve, fallback }));
}

function command([name, ...args]) {
    const win = windows.values().next().value;
    switch (name) {
        case '': return;
        case 'theme':
            settings.dark = args[0] === 'dark';
            print(`[nativeTheme] shouldUseDarkColors = ${settings.dark}`);
            raise('nativeTheme-updated');
            return;
        case 'maximize': case 'unmaximize': case 'minimize': case 'restore': case 'close':
            if (win) actions[name](win);
            return;
        case 'fullscreen':
            if (win) actions.setFullScreen(win, args[0] !== 'off');
            return;
        case 'resize':
            if (win) actions.resize(win, Number(args[0]), Number(args[1]));
            return;
        case 'quit':
            quit(0);
            return;
        default:
            print('commands: theme dark|light, maximize, unmaximize, minimize, restore, '
                + 'fullscreen on|off, resize W H, close, quit');
    }
}

// ---- the app ----------------------------------------------------------------------------------

function freePort() {
    return new Promise((resolve, reject) => {
        const server = net.createServer();
        server.once('error', reject);
        server.listen(0, () => {
            const { port } = server.address();
            server.close(() => resolve(port));
        });
    });
}

// The app runs in its content root, so paths in the command that exist from here are made
// absolute first.
function appCommand(argv) {
    const cmd = argv.length > 0 ? argv.slice()
        : ['dotnet', path.join(settings.contentRoot, 'bin', 'Debug', 'net10.0', 'Jalveren.dll')];
    const resolved = cmd.map((arg, i) => (i > 0 && !arg.startsWith('-') && !arg.startsWith('/')
        && fs.existsSync(arg) ? path.resolve(arg) : arg));
    if (path.basename(resolved[0]) === 'dotnet' && resolved[1] === 'run' && !resolved.includes('--')) {
        resolved.push('--');
    }
    return resolved;
}

let socket = null;
let appProcess = null;
let quitting = false;
let browser = null;
let webPort = 0;

function emit(name, ...args) {
    if (socket) socket.emit(name, ...args);
    else log(`no app connected to answer ${name}`);
}

// `register-X[-event]` with a key asks for `X` + key whenever X happens (a window id for window
// events, the hash code of the API object otherwise).
const registered = new Map();
function register(packetName, key) {
    const name = packetName.replace(/^register-/, '').replace(/-event$/, '');
    if (!registered.has(name)) registered.set(name, new Set());
    registered.get(name).add(String(key));
}
function raise(name, ...args) {
    for (const key of registered.get(name) || []) emit(name + key, ...args);
}
function raiseWindow(name, win) {
    if ((registered.get(name) || new Set()).has(String(win.id))) emit(name + win.id);
}

async function quit(code) {
    if (quitting) return;
    quitting = true;
    if (browser) await browser.close();
    if (appProcess) {
        const child = appProcess;
        const gone = new Promise((resolve) => child.once('exit', resolve));
        try { process.kill(-child.pid, 'SIGTERM'); } catch { /* already gone */ }
        const timer = setTimeout(() => { try { process.kill(-child.pid, 'SIGKILL'); } catch { /* gone */ } }, 5000);
        await gone;
        clearTimeout(timer);
    }
    process.exit(code);
}

// ---- windows ----------------------------------------------------------------------------------

const windows = new Map();
let nextWindowId = 1;

// Starts chromium once, for the first window; resolves false when it cannot start.
let browserStarted = null;
async function startBrowser(width, height) {
    browser = new Browser({
        executable: settings.browser,
        port: settings.debugPort || await freePort(),
        onBinding: pageCall,
        onTargetGone: (targetId) => {
            const gone = [...windows.values()].find((w) => w.targetId === targetId);
            if (gone && !gone.closing) windowClosed(gone);
        },
        onExit: () => { log('chromium ended'); if (!quitting) quit(0); },
    });
    try {
        print(`[host] chromium remote debugging: ${await browser.start(width, height)}`);
        return true;
    } catch (err) {
        log(`no window: ${err.message} (apt-get install chromium, or JALVEREN_BROWSER=none)`);
        quit(1);
        return false;
    }
}

async function createWindow(options, url) {
    const win = {
        id: nextWindowId++, url, targetId: null, sessionId: null,
        maximized: false, minimized: false, fullScreen: false, closing: false,
    };
    windows.set(win.id, win);
    const width = options.width || 800;
    const height = options.height || 600;
    print(`[BrowserWindow ${win.id}] ${url} (${width}x${height}${options.frame === false ? ', frameless' : ''})`);
    if (settings.browser !== 'none') {
        browserStarted = browserStarted || startBrowser(width, height);
        if (!await browserStarted) return;
        Object.assign(win, await browser.open(width, height, pageShim));
    }
    // As Electron's host does: the window starts loading its URL, then the app is answered. The
    // app holds the window only once it has taken that answer in.
    load(win, url);
    emit('BrowserWindowCreated', win.id);
    if (options.fullscreen) actions.setFullScreen(win, true);
}

// Starts loading a page in the window without waiting for it, as Electron's loadURL does.
function load(win, url) {
    if (browser && win.sessionId) browser.navigate(win.sessionId, url).catch((err) => log(err.message));
}

function windowClosed(win) {
    windows.delete(win.id);
    print(`[BrowserWindow ${win.id}] closed`);
    raiseWindow('browserWindow-closed', win);
    emit('BrowserWindowClosed', [...windows.keys()]);
    if (windows.size === 0) {
        if (registered.has('app-window-all-closed')) raise('app-window-all-closed');
        else quit(0);
    }
}

function setBounds(win, bounds) {
    if (browser && win.targetId) {
        browser.setBounds(win.targetId, bounds).catch((err) => log(err.message));
    }
}

const actions = {
    maximize(win) {
        if (win.maximized && !win.minimized) return;
        win.maximized = true;
        win.minimized = false;
        setBounds(win, { windowState: 'maximized' });
        raiseWindow('browserWindow-maximize', win);
    },
    unmaximize(win) {
        if (!win.maximized) return;
        win.maximized = false;
        setBounds(win, { windowState: 'normal' });
        raiseWindow('browserWindow-unmaximize', win);
    },
    minimize(win) {
        if (win.minimized) return;
        win.minimized = true;
        setBounds(win, { windowState: 'minimized' });
        raiseWindow('browserWindow-minimize', win);
    },
    restore(win) {
        if (!win.minimized) return;
        win.minimized = false;
        setBounds(win, { windowState: win.maximized ? 'maximized' : 'normal' });
        raiseWindow('browserWindow-restore', win);
    },
    setFullScreen(win, flag) {
        if (win.fullScreen === flag) return;
        win.fullScreen = flag;
        setBounds(win, { windowState: flag ? 'fullscreen' : (win.maximized ? 'maximized' : 'normal') });
        raiseWindow(flag ? 'browserWindow-enter-full-screen' : 'browserWindow-leave-full-screen', win);
    },
    // The page's resize listener raises the resize event once the size has changed.
    resize(win, width, height) {
        setBounds(win, { width, height });
    },
    async close(win) {
        if (win.closing) return;
        win.closing = true;
        raiseWindow('browserWindow-close', win);
        if (browser && win.targetId) await browser.closeTarget(win.targetId).catch(() => {});
        windowClosed(win);
    },
};

// ---- answers shared by the app's calls and its pages' calls -----------------------------------

async function showMessageBox(options) {
    const buttons = options.buttons && options.buttons.length > 0 ? options.buttons : ['OK'];
    const fallback = String(options.defaultId || 0);
    const text = [options.title, options.message, options.detail].filter(Boolean).join(' | ');
    const answer = await ask(`[dialog.showMessageBox] ${text}\n  answer with a button index: `
        + `${buttons.map((b, i) => `${i}=${b}`).join(' ')}`, fallback);
    const index = Number.parseInt(answer, 10);
    return { response: index >= 0 && index < buttons.length ? index : Number(fallback), checkboxChecked: false };
}

async function showOpenDialog(options) {
    const properties = (options.properties || []).join(', ');
    const answer = await ask(`[dialog.showOpenDialog] ${options.title || ''} (${properties})\n`
        + '  answer with a path, or an empty line to cancel:', '');
    return answer ? [answer] : [];
}

function showErrorBox(title, content) {
    print(`[dialog.showErrorBox] ${title}: ${content}`);
}

function openExternal(url) {
    print(`[shell.openExternal] ${url}`);
    return '';
}

function openPath(target) {
    print(`[shell.openPath] ${target}`);
    return '';
}

// The update on offer: the `version` (and optional `path`) of the feed file the setting names.
function readUpdateFeed() {
    if (!settings.updateFeed) return null;
    const text = fs.readFileSync(settings.updateFeed, 'utf8');
    let feed;
    if (text.trim().startsWith('{')) {
        feed = JSON.parse(text);
    } else {
        feed = {};
        for (const match of text.matchAll(/^(\w+):\s*['"]?(.*?)['"]?\s*$/gm)) feed[match[1]] = match[2];
    }
    if (!feed.version) throw new Error(`${settings.updateFeed} has no version`);
    return feed;
}

function checkForUpdates(completeName, errorName, guid) {
    raise('autoUpdater-checking-for-update');
    let feed;
    try {
        feed = readUpdateFeed();
    } catch (err) {
        print(`[autoUpdater] error: ${err.message}`);
        raise('autoUpdater-error', err.message);
        emit(errorName + guid, err.message);
        return;
    }
    if (!feed) {
        print('[autoUpdater] no update feed: no update');
        raise('autoUpdater-update-not-available', { version: settings.version });
        emit(completeName + guid, null);
        return;
    }
    const updateInfo = {
        version: String(feed.version), files: [], releaseName: feed.releaseName || '',
        releaseNotes: [], releaseDate: feed.releaseDate || '', stagingPercentage: 100,
    };
    print(`[autoUpdater] feed ${settings.updateFeed}: version ${updateInfo.version}`);
    raise(updateInfo.version === settings.version ? 'autoUpdater-update-not-available'
        : 'autoUpdater-update-available', updateInfo);
    emit(completeName + guid, { updateInfo, download: null, cancellationToken: null });
}

function downloadUpdate(guid) {
    let feed = null;
    try { feed = readUpdateFeed(); } catch (err) { log(err.message); }
    const version = feed ? String(feed.version) : 'none';
    const file = (feed && feed.path) || '';
    print(`[autoUpdater.downloadUpdate] version ${version}${file ? `: ${file}` : ''}`);
    raise('autoUpdater-update-downloaded', { version, files: [], releaseNotes: [] });
    emit(`autoUpdaterDownloadUpdateComplete${guid}`, file);
}

// ---- the bridge: events the app's Electron.* calls emit ---------------------------------------

const windowOf = (value) => windows.get(Number(value && typeof value === 'object' ? value.id : value));
const onWindow = (action) => (id, ...args) => { const win = windowOf(id); if (win) action(win, ...args); };

const bridge = {
    appGetVersion: () => emit('appGetVersionCompleted', settings.version),
    appQuit: () => quit(0),
    appExit: (code) => quit(Number(code) || 0),

    'nativeTheme-shouldUseDarkColors': () => emit('nativeTheme-shouldUseDarkColors-completed', settings.dark),

    showMessageBox: async (...args) => {
        const guid = args.pop();
        const result = await showMessageBox(args.pop() || {});
        emit(`showMessageBoxComplete${guid}`, [result.response, result.checkboxChecked]);
    },
    showOpenDialog: async (win, options, guid) => {
        const paths = await showOpenDialog(options || {});
        // ElectronNET.API URL-decodes each path it gets back.
        emit(`showOpenDialogComplete${guid}`, paths.map(encodeURIComponent));
    },
    showErrorBox: (title, content) => showErrorBox(title, content),

    'shell-openExternal': (url) => emit('shell-openExternalCompleted', openExternal(url)),
    'shell-openPath': (target) => emit('shell-openPathCompleted', openPath(target)),

    autoUpdaterCheckForUpdatesAndNotify: (guid) => checkForUpdates(
        'autoUpdaterCheckForUpdatesAndNotifyComplete', 'autoUpdaterCheckForUpdatesAndNotifyError', guid),
    autoUpdaterCheckForUpdates: (guid) => checkForUpdates(
        'autoUpdaterCheckForUpdatesComplete', 'autoUpdaterCheckForUpdatesError', guid),
    autoUpdaterDownloadUpdate: (guid) => downloadUpdate(guid),

    createBrowserWindow: (options, url) => createWindow(options || {}, url || `http://localhost:${webPort}`),
    browserWindowLoadURL: onWindow((win, url) => {
        print(`[BrowserWindow ${win.id}] loads ${url}`);
        load(win, url);
    }),
    browserWindowClose: onWindow(actions.close),
    browserWindowDestroy: onWindow(actions.close),
    browserWindowMaximize: onWindow(actions.maximize),
    browserWindowUnmaximize: onWindow(actions.unmaximize),
    browserWindowMinimize: onWindow(actions.minimize),
    browserWindowRestore: onWindow(actions.restore),
    browserWindowSetFullScreen: onWindow((win, flag) => actions.setFullScreen(win, !!flag)),
    browserWindowIsMaximized: (id) => emit('browserWindow-isMaximized-completed', !!(windowOf(id) || {}).maximized),
    browserWindowIsMinimized: (id) => emit('browserWindow-isMinimized-completed', !!(windowOf(id) || {}).minimized),
    browserWindowIsFullScreen: (id) => emit('browserWindow-isFullScreen-completed', !!(windowOf(id) || {}).fullScreen),
    browserWindowShow: () => {},
    browserWindowFocus: () => {},
};

// ---- the pages: calls of the require('electron') shim -----------------------------------------

const pageCalls = {
    'app.getVersion': () => settings.version,
    'dialog.showOpenDialog': async (win, options) => {
        const filePaths = await showOpenDialog(options || {});
        return { canceled: filePaths.length === 0, filePaths };
    },
    'dialog.showMessageBox': (win, options) => showMessageBox(options || {}),
    'dialog.showErrorBox': (win, title, content) => showErrorBox(title, content),
    'shell.openExternal': (win, url) => { openExternal(url); },
    'shell.openPath': (win, target) => openPath(target),
    'window.minimize': (win) => actions.minimize(win),
    'window.maximize': (win) => actions.maximize(win),
    'window.unmaximize': (win) => actions.unmaximize(win),
    'window.restore': (win) => actions.restore(win),
    'window.close': (win) => actions.close(win),
    'window.setFullScreen': (win, flag) => actions.setFullScreen(win, flag),
    'window.isMaximized': (win) => win.maximized,
    'window.isFullScreen': (win) => win.fullScreen,
    'window.resized': (win) => raiseWindow('browserWindow-resize', win),
};

async function pageCall(sessionId, payload) {
    const win = [...windows.values()].find((w) => w.sessionId === sessionId);
    let request;
    try { request = JSON.parse(payload); } catch { return; }
    const handler = pageCalls[request.name];
    if (!win || !handler) {
        log(`page call not answered: ${request.name}`);
        return;
    }
    let result = null;
    try {
        result = await handler(win, ...(request.args || []));
    } catch (err) {
        log(`${request.name}: ${err.message}`);
    }
    if (request.id && browser && !win.closing) {
        const reply = `window.__jalverenHostReply(${request.id}, ${JSON.stringify(result === undefined ? null : result)})`;
        browser.evaluate(sessionId, reply).catch((err) => log(err.message));
    }
}

// ---- start ------------------------------------------------------------------------------------

async function main() {
    const httpServer = http.createServer();
    const io = socketIo(httpServer, { serveClient: false });
    await new Promise((resolve) => httpServer.listen(0, resolve));
    const socketPort = httpServer.address().port;
    webPort = await freePort();

    io.on('connection', (connection) => {
        socket = connection;
        log('app connected');
        connection.use((packet, next) => {
            const [name, ...args] = packet;
            if (name.startsWith('register-')) register(name, args[0]);
            else if (!bridge[name]) log(`event not answered: ${name}`);
            next();
        });
        for (const [name, handler] of Object.entries(bridge)) {
            connection.on(name, (...args) => {
                Promise.resolve().then(() => handler(...args)).catch((err) => log(`${name}: ${err.message}`));
            });
        }
        connection.on('disconnect', () => { if (socket === connection) socket = null; });
    });

    const [file, ...args] = appCommand(process.argv.slice(2));
    args.push(`/electronPort=${socketPort}`, `/electronWebPort=${webPort}`);
    print(`[host] starting in ${settings.contentRoot}: ${file} ${args.join(' ')}`);
    appProcess = spawn(file, args, { cwd: settings.contentRoot, stdio: ['ignore', 'inherit', 'inherit'], detached: true });
    appProcess.on('error', (err) => { log(`cannot start the app: ${err.message}`); appProcess = null; quit(1); });
    appProcess.on('exit', (code, signal) => {
        appProcess = null;
        if (!quitting) {
            log(`the app ended (${signal || code})`);
            quit(code === null ? 1 : code);
        }
    });

    process.on('uncaughtException', (err) => { log(err.stack || err.message); quit(1); });
    process.on('SIGINT', () => quit(130));
    process.on('SIGTERM', () => quit(143));
}

main().catch((err) => {
    log(err.stack || err.message);
    quit(1);
});
