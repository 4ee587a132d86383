var Xy={ab:function(a){a.reverse()},cd:function(a,b){a.splice(0,b)},
ef:function(a,b){var c=a[0];a[0]=a[b%a.length];a[b%a.length]=c}};
Zq=function(a){a=a.split("");Xy.ef(a,3);Xy.ab(a,1);Xy.cd(a,2);Xy.ef(a,5);return a.join("")};
var player={};player.load=function(c,s){c.set("signature",Zq(s))};
