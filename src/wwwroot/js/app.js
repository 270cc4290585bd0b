// Measures the browser window and page elements, and starts file downloads.
window.getWindowDimensions = () => ({ width: window.innerWidth, height: window.innerHeight });

window.getElementDimensions = (id) => {
    const element = document.getElementById(id);
    return element ? { width: element.clientWidth, height: element.clientHeight } : { width: 0, height: 0 };
};

window.downloadFileFromUrl = (fileName, url) => {
    const anchor = document.createElement("a");
    anchor.href = url;
    anchor.download = fileName ?? "";
    anchor.click();
    anchor.remove();
};

window.OpenFile = (url) => window.open(url, "_blank");
