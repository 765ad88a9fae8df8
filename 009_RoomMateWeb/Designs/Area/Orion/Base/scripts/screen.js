// Area (Orion): each room of the area with its status now and its next meeting, with the commands each room allows.
// Scripts/display.js polls the data and calls Display.render.
Display.render = function (d) {
    var items = d.Items || [], boxes;
    Display.list('rooms', 'roomRow', items);
    boxes = document.querySelectorAll('#rooms .actions');
    items.forEach(function (item, n) { Display.buttons(boxes[n], item); });
};
