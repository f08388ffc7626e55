// Shows PDF files in a page element: renderPdfs(elementId, paths) puts one embed per file into it.
window.pdfViewer = {
    renderPdfs(elementId, paths) {
        const container = document.getElementById(elementId);
        if (!container) return;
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
