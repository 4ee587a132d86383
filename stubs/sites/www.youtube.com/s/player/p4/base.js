var player={};player.load=function(c,s){c.set("signature",Tr(s))};
function Tr(a)
