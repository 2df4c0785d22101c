// Stand-in for Electron's host process, written for Jalveren: the `require('electron')` that the
// page's own scripts call (Electron gives them the real one). Injected into every window's page
// before its scripts run; each member forwards to the host through the CDP binding
// `__jalverenHost`, and the host answers through `__jalverenHostReply`. Unlike Electron's remote
// module, every call returns a promise.
'use strict';

function electronShim() {
    if (typeof window.__jalverenHost !== 'function' || window.require) {
        return;
    }
    const pending = new Map();
    let nextId = 1;

    window.__jalverenHostReply = (id, result) => {
        const resolve = pending.get(id);
        if (resolve) {
            pending.delete(id);
            resolve(result);
        }
    };

    function call(name, ...args) {
        return new Promise((resolve) => {
            const id = nextId++;
            pending.set(id, resolve);
            window.__jalverenHost(JSON.stringify({ id, name, args }));
        });
    }

    // Electron's dialog members take an optional window first: showOpenDialog([window, ]options).
    const optionsOf = (win, options) => (options === undefined ? win : options);

    const currentWindow = {
        minimize: () => call('window.minimize'),
        maximize: () => call('window.maximize'),
        unmaximize: () => call('window.unmaximize'),
        restore: () => call('window.restore'),
        close: () => call('window.close'),
        setFullScreen: (flag) => call('window.setFullScreen', !!flag),
        isMaximized: () => call('window.isMaximized'),
        isFullScreen: () => call('window.isFullScreen'),
    };
    const dialog = {
        showOpenDialog: (win, options) => call('dialog.showOpenDialog', optionsOf(win, options) || {}),
        showMessageBox: (win, options) => call('dialog.showMessageBox', optionsOf(win, options) || {}),
        showErrorBox: (title, content) => { call('dialog.showErrorBox', String(title), String(content)); },
    };
    const shell = {
        openExternal: (url) => call('shell.openExternal', String(url)),
        openPath: (path) => call('shell.openPath', String(path)),
    };
    const app = { getVersion: () => call('app.getVersion') };
    const remote = { app, dialog, shell, getCurrentWindow: () => currentWindow };
    const electron = { remote, shell };

    window.require = (name) => {
        if (name === 'electron') {
            return electron;
        }
        throw new Error(`Cannot find module '${name}'`);
    };

    // Electron raises the window's resize event when its size changes; the page sees the same.
    window.addEventListener('resize', () => {
        window.__jalverenHost(JSON.stringify({ id: 0, name: 'window.resized', args: [] }));
    });
}

module.exports = `(${electronShim.toString()})();`;
