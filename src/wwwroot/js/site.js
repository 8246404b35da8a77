// Loaded in the head, before blazor.web.js. When the html element's data-bot-block is "1" and the
// browser is automated (navigator.webdriver), the visitor gets a short notice instead of the page,
// and Blazor's script is turned off before it runs, so no interactive circuit starts.
(function () {
    var root = document.documentElement;
    if (root.getAttribute("data-bot-block") !== "1" || !navigator.webdriver) return;
    new MutationObserver(function (records) {
        records.forEach(function (record) {
            record.addedNodes.forEach(function (node) {
                if (node.tagName === "SCRIPT" && /blazor\.web\.js$/.test(node.src)) node.type = "text/plain";
            });
        });
    }).observe(root, { childList: true, subtree: true });
    document.addEventListener("DOMContentLoaded", function () {
        document.body.innerHTML = '<p class="container py-5" role="alert">Automated browsing isn\'t allowed on this site.</p>';
    });
})();
