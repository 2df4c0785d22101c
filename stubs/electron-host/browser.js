// Stand-in for Electron's host process, written for Jalveren: the windows. Electron draws a
// BrowserWindow itself; here each window is a page of Debian's chromium (headless when there is
// no DISPLAY), driven over the Chrome DevTools Protocol. The remote debugging port stays open so
// that checks can drive the same browser (e.g. playwright-core's chromium.connectOverCDP).
'use strict';

const fs = require('fs');
const os = require('os');
const path = require('path');
const http = require('http');
const { spawn } = require('child_process');
const WebSocket = require('ws');

function getJson(url) {
    return new Promise((resolve, reject) => {
        http.get(url, (res) => {
            let body = '';
            res.on('data', (chunk) => { body += chunk; });
            res.on('end', () => {
                try { resolve(JSON.parse(body)); } catch (err) { reject(err); }
            });
        }).on('error', reject);
    });
}

const sleep = (ms) => new Promise((resolve) => setTimeout(resolve, ms));

class Browser {
    // executable: chromium's path; port: remote debugging port; onBinding(sessionId, payload),
    // onTargetGone(targetId) and onExit() are called back.
    constructor({ executable, port, onBinding, onTargetGone, onExit }) {
        Object.assign(this, { executable, port, onBinding, onTargetGone, onExit });
        this.nextId = 1;
        this.calls = new Map();
        this.initialTargets = [];
    }

    async start(width, height) {
        this.userDataDir = fs.mkdtempSync(path.join(os.tmpdir(), 'jalveren-chromium-'));
        const args = [
            '--no-sandbox', '--disable-gpu', '--disable-quic', '--no-first-run',
            '--disable-background-networking', '--disable-component-update', '--disable-sync',
            `--user-data-dir=${this.userDataDir}`, `--remote-debugging-port=${this.port}`,
            `--window-size=${width},${height}`, 'about:blank',
        ];
        if (!process.env.DISPLAY) {
            // A headless screen the size of a common desktop, so that maximize has room.
            args.unshift('--headless', '--screen-info={1920x1080}');
        }
        const log = fs.openSync(path.join(this.userDataDir, 'chromium.log'), 'a');
        this.process = spawn(this.executable, args, { stdio: ['ignore', log, log], detached: true });
        this.process.on('error', (err) => { this.startError = err; });
        this.process.on('exit', () => {
            this.process = null;
            if (!this.closing) this.onExit();
        });

        const endpoint = `http://127.0.0.1:${this.port}`;
        let version = null;
        for (let i = 0; i < 200 && !version && this.process && !this.startError; i++) {
            version = await getJson(`${endpoint}/json/version`).catch(() => null);
            if (!version) await sleep(100);
        }
        if (this.startError) {
            throw new Error(`cannot start ${this.executable}: ${this.startError.message}`);
        }
        if (!version) {
            throw new Error(`chromium did not open ${endpoint}; see ${path.join(this.userDataDir, 'chromium.log')}`);
        }
        this.ws = new WebSocket(version.webSocketDebuggerUrl, { perMessageDeflate: false });
        await new Promise((resolve, reject) => { this.ws.once('open', resolve); this.ws.once('error', reject); });
        this.ws.on('message', (data) => this.receive(JSON.parse(data.toString())));
        this.ws.on('close', () => { this.ws = null; });

        await this.send('Target.setDiscoverTargets', { discover: true });
        const { targetInfos } = await this.send('Target.getTargets');
        this.initialTargets = targetInfos.filter((t) => t.type === 'page').map((t) => t.targetId);
        return endpoint;
    }

    receive(message) {
        if (message.id && this.calls.has(message.id)) {
            const { resolve, reject, method } = this.calls.get(message.id);
            this.calls.delete(message.id);
            if (message.error) reject(new Error(`${method}: ${message.error.message}`));
            else resolve(message.result);
        } else if (message.method === 'Runtime.bindingCalled') {
            this.onBinding(message.sessionId, message.params.payload);
        } else if (message.method === 'Target.targetDestroyed') {
            this.onTargetGone(message.params.targetId);
        }
    }

    send(method, params = {}, sessionId = undefined) {
        if (!this.ws) return Promise.reject(new Error(`${method}: the browser is gone`));
        const id = this.nextId++;
        this.ws.send(JSON.stringify({ id, method, params, sessionId }));
        return new Promise((resolve, reject) => this.calls.set(id, { resolve, reject, method }));
    }

    // Opens a blank page for a window, with the shim to run before the scripts of every page it
    // loads; navigate() loads the window's URL.
    async open(width, height, shim) {
        const { targetId } = await this.send('Target.createTarget', { url: 'about:blank', newWindow: true, width, height });
        const { sessionId } = await this.send('Target.attachToTarget', { targetId, flatten: true });
        await this.send('Runtime.addBinding', { name: '__jalverenHost' }, sessionId);
        await this.send('Runtime.enable', {}, sessionId);
        await this.send('Page.enable', {}, sessionId);
        await this.send('Page.addScriptToEvaluateOnNewDocument', { source: shim }, sessionId);
        // The blank page chromium opened with is not a window of the app.
        for (const initial of this.initialTargets.splice(0)) {
            await this.send('Target.closeTarget', { targetId: initial }).catch(() => {});
        }
        return { targetId, sessionId };
    }

    navigate(sessionId, url) {
        return this.send('Page.navigate', { url }, sessionId);
    }

    // bounds: a windowState (normal, minimized, maximized or fullscreen) or a size.
    async setBounds(targetId, bounds) {
        const { windowId } = await this.send('Browser.getWindowForTarget', { targetId });
        // chromium changes size or state only from the normal state.
        await this.send('Browser.setWindowBounds', { windowId, bounds: { windowState: 'normal' } });
        await this.send('Browser.setWindowBounds', { windowId, bounds });
    }

    evaluate(sessionId, expression) {
        return this.send('Runtime.evaluate', { expression }, sessionId);
    }

    closeTarget(targetId) {
        return this.send('Target.closeTarget', { targetId });
    }

    // Ends chromium (the process group it was started in) and removes its profile.
    async close() {
        this.closing = true;
        const child = this.process;
        if (child) {
            const gone = new Promise((resolve) => child.once('exit', resolve));
            try { process.kill(-child.pid, 'SIGTERM'); } catch { /* already gone */ }
            await Promise.race([gone, sleep(3000)]);
        }
        if (this.userDataDir) {
            fs.rmSync(this.userDataDir, { recursive: true, force: true });
        }
    }
}

module.exports = { Browser };
