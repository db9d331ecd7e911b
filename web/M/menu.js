// The menus come as HTML from Function.ashx into each element marked data-menu (its FunType).
function gotoUrl(url) {
    if (url.charAt(url.length - 1) !== '#') location.href = url;
}

function SubMenu(id) {
    location.href = (window.appPath || '') + '/M/BasicData/SubMenu.aspx?ID=' + encodeURIComponent(id);
}

document.addEventListener('DOMContentLoaded', function () {
    Array.prototype.forEach.call(document.querySelectorAll('[data-menu]'), function (target) {
        var request = new XMLHttpRequest();
        request.open('POST', (window.appPath || '') + '/M/ashx/Function.ashx');
        request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
        request.onload = function () {
            if (request.status === 200 && request.responseText) target.innerHTML = JSON.parse(request.responseText);
        };
        request.send('FunType=' + target.getAttribute('data-menu') + '&ID=' + encodeURIComponent(target.getAttribute('data-id') || ''));
    });
});
