// Shows PDF files in a page element: renderPdfs(elementId, paths) puts one embed per file into it.
// The caller may ask just before the element is rendered, so a missing element is waited for a while.
window.pdfViewer = {
    renderPdfs(elementId, paths, attempt = 0) {
        const container = document.getElementById(elementId);
        if (!container) {
            if (attempt < 50) setTimeout(() => this.renderPdfs(elementId, paths, attempt + 1), 100);
            return;
        }
        container.innerHTML = "";
        for (const path of paths || []) {
            const embed = document.createElement("embed");
            embed.src = path;
            embed.type = "application/pdf";
            embed.style.width = "100%";
            embed.style.height = "600px";
            container.appendChild(embed);
        }
    }
};
