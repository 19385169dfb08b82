// Posts a row's inputs, named as the entity's properties, to the controller's Insert or Update,
// or its key to Delete, then reloads the list. An empty answer means the row was refused.
function send(button, action) {
    var table = button.closest('table'), data = new URLSearchParams();
    button.closest('tr').querySelectorAll('input').forEach(function (input) {
        if (action !== 'Delete') {
            data.append(input.name, input.value);
        } else if (input.name === table.dataset.key) {
            data.append('key', input.value);
        }
    });
    fetch(table.dataset.url + action, { method: 'POST', body: token(data), credentials: 'same-origin' })
        .then(function (response) { return response.text(); })
        .then(function (text) { text ? location.reload() : alert(table.dataset.refused); });
}

// Adds the layout's anti-forgery token to a post's fields; the server refuses a post without it.
function token(data) {
    data.append('__RequestVerificationToken', document.getElementsByName('__RequestVerificationToken')[0].value);
    return data;
}
