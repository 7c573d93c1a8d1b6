// Stands in for the MiniScript interpreter: hands the script read from standard input to the npm
// package greyscript-interpreter with the intrinsics of greybel-intrinsics. print() writes to standard
// output; the interpreter's error message goes to standard error.
const { Interpreter } = require("greyscript-interpreter");
const { init } = require("greybel-intrinsics");

let source = "";
process.stdin.on("data", chunk => source += chunk).on("end", () =>
	new Interpreter({ target: "main", api: init() }).run({ customCode: source })
		.catch(error => console.error(error.message)));
