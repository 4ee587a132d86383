var player={};player.load=function(c,s){c.set("signature",Zq(s))};
function rv(a){a.reverse()}function sp(a,b){a.splice(0,b)}
Zq=function(a){a=a.split("");rv(a,1);sp(a,2);return a.join("")};
