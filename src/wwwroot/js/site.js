// The site script: every function the C# calls through IJSRuntime, and the page handlers that the
// components' inline <script> blocks defined; Header's and SegmentBar's script elements are gone, their
// functions live here.

// Header (calcBreadcrumbsSize) and SegmentBar (segmentIsFits) each assigned window.exampleJsFunctions;
// here they are one object.
window.exampleJsFunctions = {
    calcBreadcrumbsSize: function () {
        let generalContainerWidth = document.getElementsByClassName("centerContainer")[0].clientWidth - 78;
        let breadcrumbsContainerWidth = document.getElementsByClassName("breadcrumbsContentContainer")[0].clientWidth;
        return generalContainerWidth - breadcrumbsContainerWidth;
    },
    segmentIsFits: function (id, isOther) {
        function getCoordX(elem) {
            var box = elem.getBoundingClientRect();
            return box.left + pageXOffset;
        }
        let windowSize = document.body.getBoundingClientRect();
        let segment = document.getElementById(id);
        let w = isOther ? 385 : 330;
        if (segment == null) return false;
        if (getCoordX(segment) + w > (windowSize.width - 32)) {
            return false;
        }
        else {
            return true;
        }
    }
};

// GeneralSegmentBar
window.exampleJsFunctionsGeneralBar = {
    segmentIsFits: function (id, isOther) {
        function getCoordX(elem) {
            var box = elem.getBoundingClientRect();
            return box.left + pageXOffset;
        }
        let windowSize = document.body.getBoundingClientRect();
        let segment = document.getElementById(id);
        let w = isOther ? 385 : 330;
        if (segment == null) return false;
        if (getCoordX(segment) + w > (windowSize.width)) {
            return false;
        }
        else {
            return true;
        }
    }
};

// Settings
window.jsfunction = {
    focusElement: function (id) {
        const element = document.getElementById(id);
        element.focus();
    }
};

// DropdownMenu
var GetWindowHeight = () => window.innerHeight;

// TableComponent: the table calls SetDotNetReference after each render, so the reference and the
// scroll handler always belong to the table on the page now.
var Table = {
    DotNetReference: null,
    SetDotNetReference: function (reference) {
        Table.DotNetReference = reference;
        const scrollContainer = document.getElementById('scroll-container');
        if (scrollContainer !== null) {
            scrollContainer.onscroll = (e) => {
                Table.DotNetReference.invokeMethodAsync('OnScroll', e.target.scrollTop);
            };
        }
    },
    ScrollToStep: function (step) {
        const scrollContainer = document.getElementById('scroll-container');
        scrollContainer.scrollTop = scrollContainer.scrollTop - step;
    }
};

// DirectoryInput
var InitializeDirectoryInput = (id) => {
    const directoryInput = document.getElementById('directoryInput');
    const target = document.getElementById(id);

    target.ondragover = () => {
        directoryInput.classList.add('directoryInputDrag');
        return false;
    };
    target.ondragenter = () => {
        directoryInput.classList.add('directoryInputDrag');
    };
    target.ondragleave = () => {
        directoryInput.classList.remove('directoryInputDrag');
    };
    target.ondragend = () => {
        directoryInput.classList.remove('directoryInputDrag');
    };
    target.ondrop = (e) => {
        e.preventDefault();
        directoryInput.classList.remove('directoryInputDrag');

        let filesPaths = [];

        for (let f of e.dataTransfer.files) {
            filesPaths.push(f.path)
        }

        DotNet.invokeMethodAsync('Jalveren', 'ReturnDirectoryPathAsync', filesPaths);
    };
};

// DirectoryButtonInput: Blazor renders its button after this script runs, so the handlers listen on
// the document and act on events whose target is inside #drag-file-button.
(function () {
    const holderOf = (e) => e.target.closest ? e.target.closest('#drag-file-button') : null;

    document.addEventListener('dragover', (e) => {
        const holder = holderOf(e);
        if (holder === null) return;
        e.preventDefault();
        holder.classList.add('directoryInputDrag');
    });
    document.addEventListener('dragenter', (e) => {
        const holder = holderOf(e);
        if (holder === null) return;
        holder.classList.add('directoryInputDrag');
    });
    document.addEventListener('dragleave', (e) => {
        const holder = holderOf(e);
        if (holder === null) return;
        holder.classList.remove('directoryInputDrag');
    });
    document.addEventListener('dragend', (e) => {
        const holder = holderOf(e);
        if (holder === null) return;
        holder.classList.remove('directoryInputDrag');
    });

    document.addEventListener('click', (e) => {
        if (holderOf(e) === null) return;
        const Electron = require('electron').remote;
        const { dialog } = require('electron').remote;
        const mainWindow = Electron.GetCurrentWindow;

        dialog.showOpenDialog(mainWindow, { properties: ['openDirectory'] }).then(result => {
            if (!result.canceled) {
                DotNet.invokeMethodAsync('Jalveren', 'ReturnDirectoryButtonPathAsync', result.filePaths);
            }
        }).catch(err => {

        });
    });
    document.addEventListener('drop', (e) => {
        const holder = holderOf(e);
        if (holder === null) return;
        e.preventDefault();
        holder.classList.remove('directoryInputDrag');

        let filesPaths = [];

        for (let f of e.dataTransfer.files) {
            filesPaths.push(f.path)
        }

        DotNet.invokeMethodAsync('Jalveren', 'ReturnDirectoryButtonPathAsync', filesPaths);
    });
})();
