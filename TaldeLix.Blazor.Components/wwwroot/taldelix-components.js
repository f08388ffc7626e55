// Browser functions that 001's components call through IJSRuntime. Load this file on the page:
// <script src="_content/TaldeLix.Blazor.Components/taldelix-components.js"></script>

// MgGridInfoPanel: keeps the panel in view while the page scrolls, topOffset pixels from the top.
window.MgGridInfoPanel = {
    initSticky(element, topOffset) {
        if (!element) return;
        element.style.position = "sticky";
        element.style.top = (topOffset || 0) + "px";
        element.style.alignSelf = "flex-start";
    },
    disposeSticky(element) {
        if (!element) return;
        element.style.position = "";
        element.style.top = "";
        element.style.alignSelf = "";
    }
};

// MgCardView: scrolls the card with the given element id into view.
window.MgCardView = {
    scrollToElement(id) {
        const element = document.getElementById(id);
        if (element) element.scrollIntoView({ behavior: "smooth", block: "nearest" });
    }
};

// MgLazyLoadContent: reports to .NET (OnVisibilityChanged) when the element enters or leaves the
// viewport. observe returns false where IntersectionObserver is missing.
window.lazyContentObserver = {
    observers: new Map(),
    observe(element, dotNetRef, rootMargin, threshold) {
        if (!element || !("IntersectionObserver" in window)) return false;
        const observer = new IntersectionObserver(entries => {
            for (const entry of entries) dotNetRef.invokeMethodAsync("OnVisibilityChanged", entry.isIntersecting);
        }, { rootMargin: rootMargin || "0px", threshold: threshold || 0 });
        observer.observe(element);
        this.observers.set(element, observer);
        return true;
    },
    unobserve(element) {
        const observer = this.observers.get(element);
        if (!observer) return;
        observer.disconnect();
        this.observers.delete(element);
    }
};
