// The page's JS calls: a plain textarea as the editor, and helpers for the output box and clipboard.
window.setupEditor = id => {
    const area = document.createElement("textarea");
    area.spellcheck = false;
    document.getElementById(id).appendChild(area);
    window.editor = { getValue: () => area.value, setValue: value => { area.value = value; } };
};
window.setTextarea = (id, text) => { document.getElementById(id).value = text; };
window.scrollToEnd = id => { const area = document.getElementById(id); area.scrollTop = area.scrollHeight; };
window.copyToClipboard = text => navigator.clipboard.writeText(text);
